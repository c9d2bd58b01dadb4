/*
 * Wraps a WinForms ToolStripItemCollection so plugins can list, click and add menu items addressed
 * by name paths. A path is either a list of item names or one string whose first character is the
 * delimiter. Each segment is resolved among the current level's menu items, must be enabled, and
 * leads into that item's drop-down items. The same class serves the main menu and the context
 * menus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Sumo.Support.Conversion;

namespace Sumo.SumoExport
{
    public class SumoMenu
    {
        private ToolStripItemCollection _collection;
        private SumoAPI _api;

        internal SumoMenu(SumoAPI api, ToolStripItemCollection coll)
        {
            this._api = api;
            this._collection = coll;
        }

        /// <summary>
        /// Accepts either the exact Name or the name with an mi_ prefix, so callers may omit the
        /// prefix. Entries that are not ToolStripMenuItems are skipped, and the first match in
        /// collection order wins.
        /// </summary>
        internal ToolStripMenuItem SelectToolStripItem(ToolStripItemCollection collection, string name)
        {
            foreach (var item in collection)
            {
                ToolStripMenuItem tsmi = item as ToolStripMenuItem;
                if (tsmi != null)
                {
                    if (tsmi.Name == name || tsmi.Name == "mi_" + name)
                        return tsmi;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks down from the wrapped root collection one segment at a time, and a missing or
        /// disabled item at any level gives null. For a path of two names, the first must be an
        /// enabled item whose drop-down holds an enabled item with the second name.
        /// </summary>
        internal ToolStripMenuItem SelectToolStripItem(ToolStripItemCollection collection, IList<string> path)
        {
            if (path == null || path.Count == 0)
                return null;
            var thiscollection = _collection;
            ToolStripMenuItem rv = null;
            foreach (string s in path)
            {
                rv = SelectToolStripItem(thiscollection, s);
                if (rv == null || !rv.Enabled)
                    return null;
                thiscollection = rv.DropDownItems;
            }
            return rv;
        }

        /// <summary>
        /// The first character is the delimiter and the rest is split on it. For example
        /// "/File/Export" and "|File|Export" both give File and Export. A string of length zero or
        /// one gives an empty list.
        /// </summary>
        internal List<string> PathToList(string path)
        {
            if (path.Length <= 1)
                return new List<string>();
            var delim = path.Substring(0, 1);
            var list = new List<string>();
            list.AddRange(path.Substring(1).Split(delim.ToArray()));
            return list;
        }

        /// <summary>
        /// PerformClick raises the item's Click as a user click would. Returns false when the path
        /// does not resolve, which includes an empty path.
        /// </summary>
        public bool ClickItem(IList<string> path)
        {
            var item = SelectToolStripItem(this._collection, path);
            if (item == null)
                return false;
            item.PerformClick();
            return true;
        }

        public bool ClickItem(string path)
        {
            return this.ClickItem(this.PathToList(path));
        }

        /// <summary>
        /// An empty path lists the root level. Only enabled ToolStripMenuItem names are returned,
        /// in menu order, and null means the path did not resolve.
        /// </summary>
        public IEnumerable<string> GetMenuItems(IList<string> path)
        {
            ToolStripItemCollection itms = null;
            if (path.Count == 0)
            {
                itms = this._collection;
            }
            else
            {
                var found = SelectToolStripItem(this._collection, path);
                if (found == null)
                {
                    return null;
                }
                itms = found.DropDownItems;
            }

            var rv = new List<string>();
            foreach (var itm in itms)
            {
                var itmraw = itm as ToolStripMenuItem;
                if (itmraw == null || !itmraw.Enabled)
                    continue;
                rv.Add(itmraw.Name);
            }
            return rv;
        }

        public IEnumerable<string> GetMenuItems(string path)
        {
            return this.GetMenuItems(this.PathToList(path));
        }

        /// <summary>
        /// Appends the new item at the end of the resolved level, or of the root for an empty path,
        /// and returns null when the path does not resolve. Names are not checked for duplicates,
        /// so a later lookup finds whichever equal name comes first.
        /// </summary>
        public SumoMenuItem AddMenuItem(IList<string> path, string name, string text)
        {
            ToolStripItemCollection itms = null;
            if (path.Count == 0)
            {
                itms = this._collection;
            }
            else
            {
                var found = SelectToolStripItem(this._collection, path);
                if (found == null)
                    return null;
                itms = found.DropDownItems;
            }

            var rv = new SumoMenuItem(_api, name, text);
            itms.Add(rv._tsmi);
            return rv;
        }

        public SumoMenuItem AddMenuItem(string path, string name, string text)
        {
            return this.AddMenuItem(this.PathToList(path), name, text);
        }
    }
}
