/*
 * Tells a first request, an update and a request for more apart; Invalid is the default.
 */
using System.Xml.Serialization;
using System.Windows;
namespace BRIVITRO.Views
{
    #region 实时数据项
   
    public enum RequestType
    { 
        Invalid,
        ReqFirst,
        ReqUpdate,
        ReqMore
    }


    

 
    #endregion
}
