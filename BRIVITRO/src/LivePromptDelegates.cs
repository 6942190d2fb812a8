/*
 * Declares three callback signatures; the upload one has the same parameters as
 * DownLoadDataCompletedNotify, so handlers of either shape match.
 */
using System.Xml.Serialization;
using System.Windows;
using Community.CsharpSqlite.SQLiteClient;
using Newtonsoft.Json;


namespace BRIVITRO

{
    public delegate void LivePItemStateChangeNotify(object sender, LPItemStateChangeEventArgs args);
    public delegate void LivePromptsChangeNotify(LivePSChangeEventArgs args);
    public delegate void UpLoadLPCompletedNotufy(object sender, CustomCompletedEventArgs e);

}
