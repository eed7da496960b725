/*
 * Fetches key/value settings from a remote endpoint into static dictionaries, then loads
 * announcement lists from a URL taken from those settings. InitService fixes the order:
 * LoadOEMData builds OEM and LowerOEM, then GetOEM reads "AnnounceLink" for LoadAnnounce. GetOEM
 * tries an exact key first and then a lower-cased one. Announcement JSON is parsed, stripped of
 * "$" keys at every depth, re-serialized, bound to AnnounceItem objects and split by isPop.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CodeTitans.JSon;
using System.IO;
using RWXComLibrary.Service;
using System.Xml.Serialization;
using fastJSON;

namespace quaravel.IntegratedMarketing.Core.Service
{
    public static class DataService
    {

        #region Web OEM Variable

        public static Dictionary<string, string> OEM;
        /// <summary>
        /// Keys here are lower-cased copies of OEM keys, so "AnnounceLink" and "announcelink" share
        /// one entry and the later value wins.
        /// </summary>
        private static Dictionary<string, string> LowerOEM;
        #endregion

        #region Announcement

        public static List<AnnounceItem> Announces_NoPop;
        public static List<AnnounceItem> Announces_Pop;
        #endregion

        #region Init Service
        public static void InitService()
        {
            // GetOEM needs the dictionaries that LoadOEMData creates, so this call must come
            // first.
            LoadOEMData();
            LoadAnnounce(GetOEM("AnnounceLink"));
        }
        #endregion


        #region End Service
        public static void EndService()
        {
            
        }
        #endregion


        #region Load OEM Data
        public static void LoadOEMData()
        {
            // Both dictionaries are replaced on every call, so earlier values are dropped even
            // when the request yields no object.
            OEM = new Dictionary<string, string>();
            LowerOEM = new Dictionary<string, string>();


            // Stays empty when the file is absent; otherwise the file's whole text is inserted
            // into the query as-is.
            string vid = "";
            if (File.Exists(Path.Combine(PathService.ResPath, "OEM")))
            {
                vid = File.ReadAllText(Path.Combine(PathService.ResPath, "OEM"));
            }

            // The tick count changes between calls, so each request URL differs.
            string jsonData = ValidateNetwork.GetURLText(
                                    string.Format("http://{0}/API/OEM.php?sid={1}&vid={2}&_={3}"
                                        , "backend.example", 1, vid, DateTime.Now.Ticks));


            IJSonObject oem = new JSonReader().ReadAsJSonObject(jsonData);
            // When parsing yields null, both dictionaries stay empty and GetOEM returns null for
            // every name.
            if (oem != null)
            {
                List<string> names = new List<string>(oem.Names);
                foreach (string n in names)
                {
                    if (OEM.ContainsKey(n))
                    {
                        OEM[n] = oem[n].StringValue;
                    }
                    else
                    {
                        OEM.Add(n, oem[n].StringValue);
                    }
                }

                // Rebuilt only after OEM is complete, so it reflects the final value of every key.
                LowerOEM = new Dictionary<string, string>();
                foreach (var en in OEM)
                {

                    string lowerkey = en.Key.ToLower();
                    string value = en.Value;
                    if (LowerOEM.ContainsKey(lowerkey))
                    {
                        LowerOEM[lowerkey] = value;
                    }
                    else
                    {
                        LowerOEM.Add(lowerkey, value);
                    }
                }
                
            }


        }
        #endregion

        #region Load Announce
        public static void LoadAnnounce(string Url)
        {
            // Leaves both announcement lists as they were before the call.
            if (string.IsNullOrEmpty(Url))
                return;


            List<AnnounceItem> temp = new List<AnnounceItem>();
            // Any exception from fetching, parsing or binding is swallowed and the method returns
            // normally.
            try
            {
                string jsonData = ValidateNetwork.GetURLText(Url);
                // Round trip: generic dictionaries and lists are cleaned, turned back into text
                // and then bound to the typed list.
                object parsed = RemoveTypeMetadata(fastJSON.JSON.Parse(jsonData));
                temp = fastJSON.JSON.ToObject<List<AnnounceItem>>(fastJSON.JSON.ToJSON(parsed));

                if (temp != null)
                {
                    // Items whose isPop is neither "0" nor "1" go into neither list.
                    Announces_NoPop = temp.FindAll(i => "0".Equals(i.isPop));
                    if (Announces_NoPop == null)
                        Announces_NoPop = new List<AnnounceItem>();

                    Announces_Pop = temp.FindAll(i => "1".Equals(i.isPop));
                    if (Announces_Pop == null)
                        Announces_Pop = new List<AnnounceItem>();

                }

            }
            catch
            {
            }
        }

        private static object RemoveTypeMetadata(object node)
        {
            Dictionary<string, object> dict = node as Dictionary<string, object>;
            if (dict != null)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> kv in dict)
                {
                    // A "$" key is dropped together with its value, e.g. {"$type":"X","title":"a"}
                    // becomes {"title":"a"}.
                    if (!kv.Key.StartsWith("$"))
                        result[kv.Key] = RemoveTypeMetadata(kv.Value);
                }
                return result;
            }

            List<object> list = node as List<object>;
            if (list != null)
                return list.ConvertAll<object>(RemoveTypeMetadata);

            return node;
        }
        #endregion

        #region Get OEM Value
        public static string GetOEM(string Name)
        {
            if (!string.IsNullOrEmpty(Name))
            {
                // Exact match first; a request for "announcelink" misses a stored "AnnounceLink"
                // here and is found through LowerOEM.
                if (OEM.ContainsKey(Name))
                {
                    return OEM[Name];
                }
                else
                {
                    string key = Name.ToLower();
                    if (LowerOEM.ContainsKey(key))
                        return LowerOEM[key];
                }
                   
            }


            // Reached for a null or empty name, or a key absent in both dictionaries.
            return null;

        }
        #endregion
    }
}
