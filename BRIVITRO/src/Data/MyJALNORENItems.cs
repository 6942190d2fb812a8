/*
 * Defines one entry type holding a title, an image path and a page path, plus a collection that
 * fills itself with three fixed entries when it is built. Being an ObservableCollection, it can be
 * bound straight to a list control.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Windows.Controls;

namespace BRIVITRO.Data
{
    /// <summary>
    /// 单一条目
    /// </summary>
    public class JalnorenItem
    {
        public string Title { get; set; }
        public string ImageUrl { get; set; }
        public string NavigUri { get; set; }
    }

    /// <summary>
    /// 条目集合
    /// </summary>
    public class MyJALNORENItems : ObservableCollection<JalnorenItem>
    {
        public MyJALNORENItems()
        {
            // Entries appear in the order they are added here, and each NavigUri is a relative
            // page path.
            this.Add(new JalnorenItem { Title = "我的收藏", ImageUrl = "images/cntvfav.png", NavigUri = "/Views/MyFavoritesPage.xaml" });
            this.Add(new JalnorenItem { Title = "历史记录", ImageUrl = "images/cntvhistory.png", NavigUri = "/Views/MyHistoryPage.xaml" });
            this.Add(new JalnorenItem { Title = "分享管理", ImageUrl = "images/cntvshare.png", NavigUri = "/Views/ShareManagerPage.xaml" });
        }
    }
}
