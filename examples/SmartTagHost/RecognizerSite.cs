// Office's recognizer site and property bag: the site records each CommitSmartTag call.
using System.Collections.Generic;
using ObroVik.SmartTag;

namespace SmartTagHost
{
    internal class Commit
    {
        public string Name;
        /// <summary>
        /// 1-based: Program reads the recognized text with Substring(Start - 1, Length).
        /// </summary>
        public int Start;
        public int Length;
        public PropertyBag Properties;
    }

    /// <summary>
    /// Program makes a new site for each Recognize call, so each call's commits stay separate and
    /// in call order.
    /// </summary>
    internal class RecognizerSite : ISmartTagRecognizerSite2
    {
        public readonly List<Commit> Commits = new List<Commit>();

        public void CommitSmartTag(string smartTagName, int start, int length, ISmartTagProperties properties)
        {
            // The cast works only for bags made by GetNewPropertyBag; any other
            // ISmartTagProperties throws InvalidCastException.
            Commits.Add(new Commit { Name = smartTagName, Start = start, Length = length, Properties = (PropertyBag)properties });
        }

        public ISmartTagProperties GetNewPropertyBag()
        {
            return new PropertyBag();
        }
    }

    internal class PropertyBag : ISmartTagProperties
    {
        private readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Linear search, returning null when the key is absent.
        /// </summary>
        public string get_Read(string key)
        {
            foreach (var item in items)
                if (item.Key == key)
                    return item.Value;
            return null;
        }

        public void Write(string key, string value)
        {
            // Keys stay unique, and a rewritten key moves to the end: Write a=1, b=2, then a=3
            // leaves "b=2 a=3".
            items.RemoveAll(i => i.Key == key);
            items.Add(new KeyValuePair<string, string>(key, value));
        }

        /// <summary>
        /// Indexes are 0-based list positions; an index out of range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string get_KeyFromIndex(int index) => items[index].Key;
        public string get_ValueFromIndex(int index) => items[index].Value;
        public int Count => items.Count;

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var item in items)
                parts.Add(item.Key + "=" + item.Value);
            // An empty bag gives an empty string, which prints as [].
            return string.Join(" ", parts);
        }
    }
}
