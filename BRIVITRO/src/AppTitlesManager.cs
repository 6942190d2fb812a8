using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ImageTools.IO.Png;
using ImageTools.Utils;
using Microsoft.Phone.Shell;
using Newtonsoft.Json;
using System.Windows.Resources;
using Microsoft.Phone.Tasks;

namespace BRIVITRO
{
    public class AppTitlesManager
    {
        public static readonly AppTitlesManager Instance = new AppTitlesManager();
        private AppTitlesManager()
        {

        }
        public bool UpdateAppTile(StandardTileData data)
        {
            ShellTile currentTile = GetAppTile();
            // Returns false without touching the tile when there is no tile or no data.
            if (currentTile != null && data != null)
            {
                currentTile.Update(data);
                return true;
            }
            return false;
        }
        public void UpAppTileBGImage(string picUrl, EventHandler<AyncSetTilePicCompletedEventArgs> handler)
        {
            AyncSetTitlePic picSetter = new AyncSetTitlePic();
            // Each download helper is kept in this list so it stays referenced while its work
            // runs, and leaves it when its work completes.
            m_AyncSetList.Add(picSetter);
            picSetter.Start("AppTile", GetAppTile(), picUrl, (s, a) => { m_AyncSetList.Remove(picSetter); if (handler != null) handler(s, a); });     
       }

        /// <summary>
        /// 子磁贴操作接口
        /// </summary>
        /// <param name="key"></param>
        /// <param name="data"></param>
        /// <param name="navigationUri"></param>
        /// <returns></returns>
        public bool CreateSedTile(string key, StandardTileData data, Uri navigationUri)
        {
            ShellTile currentTile = GetSedTile(key);
            try
            {
                // An existing tile with this key is not recreated, and no change notification is
                // raised for it.
                if (currentTile != null)
                {
                    return false;
                }
                else {
                    ShellTile.Create(navigationUri, data);
                }
                // Listeners get the key of the created tile, so they can refresh just that one.
                TileChangeEventArgs args = new TileChangeEventArgs();
                args.Key = key;
                NotifyTileChanged(this, args);
            }
            catch (Exception ex)
            {
                // A failed create returns false and raises no notification.
                return false;
            }
            return true;
        }
        /// <summary>
        /// 查询是否存在
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool IsExist(string key)
        {
            ShellTile currentTile = GetSedTile(key);
            if (currentTile != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="key"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool UpdateSedTile(string key, StandardTileData data)
        {
            ShellTile currentTile = GetSedTile(key);
            if (currentTile != null)
            {
                currentTile.Update(data);
                return true;
            }
            return false;
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool DeleteSedTile(string key)
        {
            ShellTile currentTile = GetSedTile(key);
            if (currentTile != null)
            {
                currentTile.Delete();
                return true;
            }
            return false;
        }
        /// <summary>
        /// 更改图片
        /// </summary>
        /// <param name="key"></param>
        /// <param name="picUrl"></param>
        /// <param name="handler"></param>
        public void UpSedTileBGImage(string key, string picUrl, EventHandler<AyncSetTilePicCompletedEventArgs> handler)
        {
            AyncSetTitlePic picSetter = new AyncSetTitlePic();
            m_AyncSetList.Add(picSetter);
            picSetter.Start(key, GetSedTile(key),picUrl,(s, a) => { m_AyncSetList.Remove(picSetter); if (handler != null) handler(s, a); });
        }
        public void NotifyAll()
        {
            TileChangeEventArgs args = new TileChangeEventArgs();
            // IsSingle false with no Key tells listeners to refresh every tile.
            args.IsSingle = false;
            NotifyTileChanged(this, args);
        }
        #region private method
        private ShellTile GetAppTile()
        {
            // The application's own tile is taken as the first entry of ShellTile.ActiveTiles;
            // secondary tiles come after it.
            ShellTile destTile = ShellTile.ActiveTiles.First();
            return destTile;
        }
        /// <summary>
        /// 得到指定url开头的Tile
        /// 存在多个返回第一个
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private ShellTile GetSedTile(string key)
        {
            try
            {
                string escapedKey= Uri.EscapeDataString(key);
                // Matching is by the escaped key as the navigation URI's last query value, so a key
                // that only begins another tile's key ("X-1" of "X-10") does not match; the first
                // hit wins.
                ShellTile destTile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().EndsWith("=" + escapedKey));
                return destTile;
            }
            catch (Exception ex)
            {
                // Any failure while looking up a tile, including an escape error on a null key,
                // reports "no tile" rather than throwing.
                return null;
            }
        }

        #endregion

        #region 异步图片下载服务
        /// <summary>
        /// Holds every helper started by the background-image methods until its download completes.
        /// </summary>
        private List<AyncSetTitlePic> m_AyncSetList = new List<AyncSetTitlePic>();
        #endregion

        #region 瓷贴状态变化通知
        public event EventHandler<TileChangeEventArgs> TileChangeNotifyHandler;

        protected void NotifyTileChanged(object sender, TileChangeEventArgs args)
        {
            // Check if there are any Subscribers
            if (TileChangeNotifyHandler != null)
            {
                // Call the Event
                TileChangeNotifyHandler(this, args);
            }
        }
        #endregion
    }
}
