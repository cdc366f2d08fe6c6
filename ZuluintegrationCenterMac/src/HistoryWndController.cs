/*
 * Shows a read-only history table whose columns, titles and rows come from an IHistoryFormContext.
 * On load, SetupTable rebuilds the table's columns from the context, attaches a HistoryDataSource
 * built on that context, and wires double-clicks to the item callback. The window title also comes
 * from the context. Refresh makes the data source reread and reloads the table; Close hides the
 * window and ends the modal session.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using ZuluStorage;

namespace ZuluintegrationCenterMac
{
    public partial class HistoryWndController : NSWindowController
    {
        #region Private fields

        /// <summary>
        /// Supplies the column count, the column titles and the window title. Only the two-argument
        /// constructor sets it, and AwakeFromNib reads it.
        /// </summary>
        private IHistoryFormContext _formContext;
        /// <summary>
        /// Optional; when it is null, double-clicks do nothing.
        /// </summary>
        private readonly OnClickItemCol _onClickItemCol;

        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public HistoryWndController(IntPtr handle)
            : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public HistoryWndController(NSCoder coder)
            : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public HistoryWndController(IHistoryFormContext formContext, OnClickItemCol onClickItemCol)
            : base("HistoryWnd")
        {
            _formContext = formContext;
            _onClickItemCol = onClickItemCol;
        }

        #endregion

        /// <summary>
        /// Receives the row's item and the clicked column's title, not the column's index.
        /// </summary>
        public delegate void OnClickItemCol (object item, string colTitle);

        #region Methods

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            SetupTable();
            Window.Title = _formContext.Title;
        }

        // Strongly typed window accessor
        public new HistoryWnd Window
        {
            get { return (HistoryWnd)base.Window; }
        }

        private void CloseDialog(NSObject sender)
        {
            Window.OrderOut(sender);
            Window.Close();
            NSApplication.SharedApplication.StopModal();
        }

        private void SetupTable()
        {
            // The table is the scroll view's document view. Every existing column is removed
            // first, so columns from the interface file do not remain beside the generated ones.
            var tableView = vwHistory.DocumentView as NSTableView;

            foreach (var c in tableView.TableColumns())
            {
                tableView.RemoveColumn(c);
            }
            for (var i = 0; i < _formContext.GetColumnCount(); i++)
            {
                // The identifier holds the column's index as text, for example "2" for the third
                // column.
                var col = new NSTableColumn
                              {
                                  Identifier = i.ToString(),
                                  Editable = false,
                                  Title = _formContext.GetColumnTitle(i)
                              };
                tableView.AddColumn(col);
                col.ResizingMask = NSTableColumnResizing.UserResizingMask |
                                         NSTableColumnResizing.Autoresizing;
            }
            tableView.AllowsColumnResizing = true;

            // The data source is built on the same context that defined the columns. The
            // double-click handler and OnRefresh both reach it by casting the table's DataSource.
            HistoryDataSource dataSource =
                            new HistoryDataSource(_formContext);
            tableView.DataSource = dataSource;
            tableView.ReloadData();

            tableView.DoubleClick += (o, e) =>
                {
                    if (_onClickItemCol != null)
                    {
                        var tv = o as NSTableView;
                        // A double-click on the header or on an empty area gives -1 here, and is
                        // not on an item.
                        var row = tv.ClickedRow;
                        var col = tv.ClickedColumn;
                        if (row < 0 || col < 0)
                            return;
                        // ClickedColumn is a position in the table's current column list, so the
                        // title is read from the column at that position.
                        var column = tv.TableColumns()[col];
                        // A row whose item comes back null does not invoke the callback.
                        var item = (tv.DataSource as HistoryDataSource).GetItemByRow((int)row);
                        if (item != null)
                            _onClickItemCol (item, column.Title);
                    }
                };
        }
        #endregion

        #region Actions

        [Action("OnClose:")]
        private void OnClose(NSButton sender)
        {
            CloseDialog(sender);
        }

        [Action("OnRefresh:")]
        private void OnRefresh(NSButton sender)
        {
            var tableView = vwHistory.DocumentView as NSTableView;
            (tableView.DataSource as HistoryDataSource).Reread();
            tableView.ReloadData();
        }
        #endregion

        #region Outlets

        [Outlet]
        private NSButton btnClose { get; set; }

        [Outlet]
        private NSButton btnRefresh { get; set; }

        [Outlet]
        private NSScrollView vwHistory { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (btnClose != null)
            {
                btnClose.Dispose();
                btnClose = null;
            }
            if (btnRefresh != null)
            {
                btnRefresh.Dispose();
                btnRefresh = null;
            }
            if (vwHistory != null)
            {
                vwHistory.Dispose();
                vwHistory = null;
            }
        }

        #endregion
    }
}
