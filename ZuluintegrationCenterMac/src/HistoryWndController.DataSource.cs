/*
 * Serves the history window's table rows from an IHistoryFormContext. The item list is cached when
 * the data source is built and refreshed only by Reread. Each cell is found from the column's
 * numeric identifier: the context gives that column's type and a property binding, and the binding
 * is read from the row's item by reflection, as a dotted path where it has dots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using ZuluStorage;

namespace ZuluintegrationCenterMac
{
    [Register ("HistoryWndController")]
    public partial class HistoryWndController : NSWindowController
    {
        private class HistoryDataSource : NSTableViewDataSource
        {
            private IHistoryFormContext _FormContext;
            private List<object> _Items;

            public HistoryDataSource (IHistoryFormContext formContext)
            {
                _FormContext = formContext;
                // Row counts come from this cached list until Reread replaces it.
                _Items = _FormContext.GetItems ();
            }

            [Export ("numberOfRowsInTableView:")]
            public int numberOfRowsInTableView (NSTableView table)
            {
                return _Items.Count;
            }

            [Export ("tableView:objectValueForTableColumn:row:")]
            public NSObject objectValueForTableColumn (NSTableView table, NSTableColumn col, int row)
            {
                // Column identifiers must be integer strings; any other identifier makes int.Parse
                // throw.
                var idx = int.Parse (col.Identifier);
                var item = _FormContext.GetItems ()[row];
                // Columns at or beyond the context's column count show an empty string.
                if (idx < _FormContext.GetColumnCount ())
                {
                    switch (_FormContext.GetColumnType (idx))
                    {
                        case HistoryColumnType.Text:
                            return new NSString (GetItemString (item, idx));
                        case HistoryColumnType.Link:
                            return new NSUrl (GetItemString (item, idx), string.Empty);
                        default:
                            return new NSString (string.Empty);
                    }
                }
                return new NSString (string.Empty);
            }

            public void Reread ()
            {
                // The storage is reread first so that GetItems returns the refreshed items.
                _FormContext.RereadStorage ();
                _Items = _FormContext.GetItems ();
            }

            public object GetItemByRow(int row)
            {
                // Rows past the end of the cached list give null.
                if (row < _Items.Count)
                    return _Items [row];
                return null;
            }

            private string GetItemString (object item, int col)
            {
                if (col < _FormContext.GetColumnCount ())
                {
                    string propBind = _FormContext.GetColumnBinding (col);
                    var value = GetPropValue (item, propBind);

                    // A binding whose value is null shows as an empty string.
                    if (value != null)
                        return value.ToString ();
                    return string.Empty;
                }
                return string.Empty;
            }

            private static object GetPropValue(object obj, string propName)
            {
                string[] nameParts = propName.Split('.');
                if (nameParts.Length == 1)
                {
                    return obj.GetType().GetProperty(propName).GetValue(obj, null);
                }

                // For example, "Contact.Name" reads Contact from the item and then Name from that
                // result; a null along the way, or a part naming no property, gives null.
                foreach (string part in nameParts)
                {
                    if (obj == null) { return null; }

                    Type type = obj.GetType();
                    System.Reflection.PropertyInfo info = type.GetProperty(part);
                    if (info == null) { return null; }

                    obj = info.GetValue(obj, null);
                }
                return obj;
            }
        }
    }
}
