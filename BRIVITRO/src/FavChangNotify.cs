/*
 * Declares the callback signature that receives a FavChangeEventArgs when that data changes.
 */
using System.Xml.Serialization;
using System.Windows;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;


namespace BRIVITRO
{
    #region 数据改变回调
    public delegate void FavChangNotify(FavChangeEventArgs args);
    #endregion
}
