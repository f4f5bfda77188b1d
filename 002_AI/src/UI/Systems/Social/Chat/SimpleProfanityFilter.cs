using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace UI.Systems.Social.Chat
{
    public static class SimpleProfanityFilter
    {
        private const int maxStorageSize = 131072; //128kb limit for storage size
        private static List<string> blackList = null;
        public static List<string> BlackList  //formatted values from the list that was retrieved from storage
        {
            get
            {
                if (blackList == null)
                {
                    blackList = LoadLocalBlackList();
                }

                return blackList;
            }
            
        }

        /// <summary>
        /// Removes any character equal to the one before it, e.g. "heello" becomes "helo" and "lll"
        /// becomes "l".
        /// </summary>
        private static Regex regexFilter = new Regex(@"(.)(?<=\1\1)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant); //Collapses repeated characters into one.

        /// <summary>
        /// Null text or an empty list counts as clean. Matching is by substring on both collapsed
        /// and plain lowercase text without spaces, so an entry inside a longer word also matches.
        /// </summary>
        public static bool IsProfane(string text)
        {
            //Account for an empty check
            if (text == null || BlackList == null || BlackList.Count < 1)
            {
                return false;
            }

            string check = regexFilter.Replace(text, string.Empty).ToLower().Replace(" ", ""); //collapses repeated chars and removes spaces
            string plain = text.ToLower().Replace(" ", ""); //uncollapsed, so entries with doubled letters match as typed
            foreach (string s in BlackList)
            {
                if (check.Contains(s) || plain.Contains(s))
                {
                    return true;
                }
            }

            return false;
        }

        public static void UpdateBlackList()
        {

        }

        /// <summary>
        /// The list is comma separated; tabs and line breaks are stripped, entries are lowercased
        /// with spaces removed, and empty entries are dropped. Missing data yields an empty list,
        /// which the BlackList getter then caches.
        /// </summary>
        public static List<string> LoadLocalBlackList()
        {
            if (SingleMonoBehaviour<DataCollectionManager>.instance == null || SingleMonoBehaviour<DataCollectionManager>.instance.TextAssetData == null || SingleMonoBehaviour<DataCollectionManager>.instance.TextAssetData.profanityBlackList == null)
            {
                return new List<string>();
            }

            List<string> rawBlackList = new List<string>(Regex.Replace(SingleMonoBehaviour<DataCollectionManager>.instance.TextAssetData.profanityBlackList.text, @"\t|\n|\r", "").Split(',')); //remove tabs, newlines, carridge return
            List<string> profanityBlackList = new List<string>();
            for (int i = 0; i < rawBlackList.Count; i++)
            {
                string entry = rawBlackList[i].Trim().ToLower().Replace(" ", ""); //trim and make lowercase. Then remove all the spaces to make this the swear sans spaces version of this word.
                if (entry.Length > 0)
                {
                    profanityBlackList.Add(entry);
                }
            }

            return profanityBlackList;
        }
    }
}
