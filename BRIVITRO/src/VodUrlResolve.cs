/*
 * Extracts video chapter URLs from a JSON reply, either passing each one to a callback or
 * returning them as a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BRIVITRO
{
    public class VodUrlResolve
    {
        public static bool ResolveData(string str,AddItemHandler handler)
        {
            bool bErrorDone = false;
            try
            {
                var jo = JObject.Parse(str);
                // Takes the url value of each child of video.chapters, e.g.
                // {"video":{"chapters":[{"url":"a"},{"url":"b"}]}} gives a then b. A missing video
                // or chapters key throws and is caught.
                List<string> urls  = jo["video"]["chapters"].Children().Values<string>("url").ToList();
                foreach (string url in urls)
                {
                    System.Console.WriteLine(url);
                    if (handler != null)
                    {
                        handler(url);
                    }
                }
            }
            catch (ArgumentNullException)
            {
                bErrorDone = true;
            }
            catch (Exception )
            {
                bErrorDone = true;
            }

            // True whenever no exception occurred, even with zero URLs. On a failure midway,
            // including one thrown by the handler, earlier URLs were already delivered.
            return !bErrorDone;
        }

        public static List<string> ResolveData(String str)
        {
            try
            {
                var jo = JObject.Parse(str);
                var list = jo["video"]["chapters"].Children().Values<string>("url").ToList();
                // An empty chapter list yields null, the same as a parse failure.
                if (list.Count > 0)
                    return list;
                
            }
            catch (ArgumentNullException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }
    }
}
