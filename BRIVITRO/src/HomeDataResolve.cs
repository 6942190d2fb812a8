/*
 * Builds a HomeResult from one response string by handing the same text to two parsers:
 * VodDataResolve fills the video list and HeadPicResolve fills the header pictures.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace BRIVITRO
{
    public class HomeDataResolve
    {
        public static HomeResult ResolveData(string str)
        {
            HomeResult homeResult = new HomeResult();
            homeResult.List=VodDataResolve.ResolveData(str);
            homeResult.PicList = HeadPicResolve.ResolveData(str);        
            return homeResult;
        }
    }
}
