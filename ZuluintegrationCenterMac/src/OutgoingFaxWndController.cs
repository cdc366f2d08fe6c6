/*
 * A modal dialog for composing and sending a fax. The constructor takes the app delegate and the
 * fax data, AwakeFromNib binds the file table to that data's file list and fills the recipient
 * fields, and the add and remove actions edit the list and reload the table. The send action
 * checks the phone number, the file count and each file's size. It then hands file streams to the
 * PBX communicator, records the fax in outgoing storage and closes the dialog. CloseDialog ends
 * the modal session that the dialog runs in.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AppKit;
using Common;
using Configuration;
using Foundation;
using PBXCommunicator;

namespace ZuluintegrationCenterMac
{
    /// <summary>
    /// Fax dialog. The file list is shared with _faxData, and additions and removals change that
    /// collection directly.
    /// </summary>
    [Register("OutgoingFaxWndController")]
    public class OutgoingFaxWndController : AppKit.NSWindowController
    {
        /// <summary>
        /// These two fields are set only by the constructor that takes the app delegate and the fax
        /// data. The nib-based constructors leave them null, while AwakeFromNib and the send action
        /// both read them.
        /// </summary>
        private readonly OutFaxData _faxData;
        private readonly AppDelegate _AppDelegate;

        #region Constructors

        // Called when created from unmanaged code
        public OutgoingFaxWndController(IntPtr handle)
            : base(handle)
        {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public OutgoingFaxWndController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        public OutgoingFaxWndController(AppDelegate appDelegate, OutFaxData faxData)
            : base("OutgoingFaxWnd")
        {
            _faxData = faxData;
            _AppDelegate = appDelegate;
            Initialize();
        }

        #endregion

        // Shared initialization code
        void Initialize()
        {
        }

        // Strongly typed window accessor
        public new OutgoingFaxWnd Window
        {
            // The cast expects the nib's window to be an OutgoingFaxWnd. On first access,
            // base.Window loads the nib named in the constructor.
            get { return (OutgoingFaxWnd)base.Window; }
        }

        /// <summary>
        /// The window is hidden and closed, and then StopModal ends the application's modal loop so
        /// that the caller's modal run returns.
        /// </summary>
        private void CloseDialog(NSObject sender)
        {
            Window.OrderOut(sender);
            Window.Close();
            NSApplication.SharedApplication.StopModal();
        }

        public override void AwakeFromNib()
        {
            // The table's data source is set before the fields are filled. Both steps read
            // _faxData, so they need the delegate-and-data constructor.
            SetupFileList();
            tbRecipientPhone.StringValue = _faxData.RecipientPhoneNumber;
            tbRecipientName.StringValue = _faxData.RecipientName;
        }

        #region Actions

        [Action("OnAddFiles:")]
        private void OnAddFiles(NSObject sender)
        {
            // Only PDF, TIFF and PostScript files can be picked; a result of 1 means the user
            // confirmed the selection.
            var op = new NSOpenPanel();
            op.ReleasedWhenClosed = true;
            op.Prompt = "Select file";
            op.AllowedFileTypes = new string[] { "pdf", "tif", "tiff", "ps" };
            var result = op.RunModal();
            if (result == 1)
            {
                // Filenames holds full paths, and each path is wrapped in a FileInfo, which the
                // size check and the send read later.
                foreach (var fileName in op.Filenames)
                {
                    // The same file can be added twice; nothing removes duplicates.
                    _faxData.Files.Add(new FileInfo(fileName));
                }
                var tableView = lbFiles.DocumentView as NSTableView;
                tableView.ReloadData();
            }
        }

        [Action("OnRemoveFiles:")]
        private void OnRemoveFiles(NSObject sender)
        {
            var tableView = lbFiles.DocumentView as NSTableView;
            // SelectedRow is a native integer and is narrowed to int for the list index. The upper
            // bound guards against a selection left over from an older list.
            var row = (int)tableView.SelectedRow;
            // Only a single row is removed. SelectedRow is -1 when nothing is selected, and that
            // case is skipped.
            if (row > -1 && row < _faxData.Files.Count)
            {
                _faxData.Files.RemoveAt(row);
            }
            // The table is reloaded even when nothing was removed.
            tableView.ReloadData();
        }

        [Action("OnCloseClick:")]
        private void OnCloseClick(NSObject sender)
        {
            CloseDialog(sender);
        }

        [Action("OnSendClick:")]
        private void OnSendClick(NSObject sender)
        {
            // The number is trimmed before the regex check, and the same trimmed value goes to the
            // send and to the history entry. The name and the message are used as typed.
            var recipientPhone = tbRecipientPhone.StringValue.Trim();
            // This is lazy: the streams open only when the sequence is enumerated, by the send.
            var sendFaxData = _faxData.Files.Select(f => new FileFaxData_Stream { Stream = new FileStream(f.FullName, FileMode.Open, FileAccess.Read), MimeType = MIMEAssistant.GetMIMEType(f.FullName) });
            // The configuration supplies both the size limit and the sender name, email and phone
            // used below.
            var generalConfig = General.Get();

            // Regex.IsMatch succeeds if the pattern matches anywhere in the text, unless the
            // pattern itself is anchored.
            if (Regex.IsMatch(recipientPhone, Const.PhoneCheckRegex))
            {
                if (_faxData.Files.Count > 0)
                {
                    // Every size is checked before anything is sent, so an oversized file leaves
                    // nothing sent and keeps the dialog open.
                    foreach (var fi in _faxData.Files)
                    {
                        // The size limit is in megabytes, so a limit of 5 means 5 × 1024 × 1024 =
                        // 5,242,880 bytes. The first file over the limit stops the send.
                        if (fi.Length > generalConfig.MaxTransferFaxSizeMB * 1024L * 1024L)
                        {
                            var alert = new NSAlert { MessageText = string.Format("The file {0} size exceed maximumm allowed {1} MB", fi.Name, generalConfig.MaxTransferFaxSizeMB) };
                            alert.RunModal();
                            return;
                        }
                    }
                    var pbxCommunicator = PBXCommunicator.PBXCommunicator.Get();
                    // This call receives sendFaxData, the lazy sequence built above; its streams
                    // are opened from the current file list.
                    pbxCommunicator.OutgoingFax(recipientPhone, tbRecipientName.StringValue,
                                            tbMessage.StringValue, generalConfig.MyName, generalConfig.MyEmail,
                                            generalConfig.MyPhone, sendFaxData);

                    // The history entry shares the same Files collection as the dialog.
                    _AppDelegate.TheStorageFolderFaxes.AddOutgoing(new OutFaxData
                    {
                        Files = _faxData.Files,
                        Message = tbMessage.StringValue,
                        MyPhoneNumber = generalConfig.MyPhone,
                        MyName = generalConfig.MyName,
                        MyEmail = generalConfig.MyEmail,
                        RecipientPhoneNumber = recipientPhone,
                        RecipientName = tbRecipientName.StringValue
                    }, DateTime.Now);
                    
                    // The dialog closes only after both the send and the history entry. Each alert
                    // path instead leaves it open so the user can correct the input.
                    CloseDialog(sender);
                }
                else
                {
                    // This branch is reached when the phone number is valid but the file list is
                    // empty.
                    var alert = new NSAlert { MessageText = "No files to send" };
                    alert.RunModal();
                }
            }
            else
            {
                var alert = new NSAlert { MessageText = "The phone number has an invalid format" };
                alert.RunModal();
            }
        }
        #endregion

        /// <summary>
        /// The table reads _faxData.Files directly, so each change to the list needs ReloadData.
        /// </summary>
        private void SetupFileList()
        {
            // The data source holds the same collection as _faxData.Files, so the table shows
            // whatever the add and remove actions left in it.
            var dataSource =
                new FileListDataSource(
                    _faxData.Files);

            var tableView = lbFiles.DocumentView as NSTableView;
            tableView.DataSource = dataSource;
        }

        #region Outlets

        /// <summary>
        /// The nib connects these outlets, and they are null until it has been loaded.
        /// </summary>
        [Outlet]
        private NSButton btnAddFiles { get; set; }

        [Outlet]
        private NSButton btnClose { get; set; }

        [Outlet]
        private NSButton btnRemoveFiles { get; set; }

        [Outlet]
        private NSButton btnSend { get; set; }

        [Outlet]
        private NSScrollView lbFiles { get; set; }

        [Outlet]
        private NSTextField tbMessage { get; set; }

        [Outlet]
        private NSTextField tbRecipientName { get; set; }

        [Outlet]
        private NSTextField tbRecipientPhone { get; set; }

        /// <summary>
        /// Each outlet is disposed and then set to null, and the null checks let a repeated call
        /// skip outlets already released.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (tbRecipientPhone != null)
            {
                tbRecipientPhone.Dispose();
                tbRecipientPhone = null;
            }
            if (tbRecipientName != null)
            {
                tbRecipientName.Dispose();
                tbRecipientName = null;
            }
            if (tbMessage != null)
            {
                tbMessage.Dispose();
                tbMessage = null;
            }
            if (lbFiles != null)
            {
                lbFiles.Dispose();
                lbFiles = null;
            }
            if (btnAddFiles != null)
            {
                btnAddFiles.Dispose();
                btnAddFiles = null;
            }
            if (btnRemoveFiles != null)
            {
                btnRemoveFiles.Dispose();
                btnRemoveFiles = null;
            }
            if (btnSend != null)
            {
                btnSend.Dispose();
                btnSend = null;
            }
            if (btnClose != null)
            {
                btnClose.Dispose();
                btnClose = null;
            }
        }

        #endregion

        /// <summary>
        /// Read-only table source showing only the file names.
        /// </summary>
        private class FileListDataSource : NSTableViewDataSource
        {
            /// <summary>
            /// This field refers to the caller's collection; it is not a copy.
            /// </summary>
            private ObservableCollection<FileInfo> _Files;

            public FileListDataSource(ObservableCollection<FileInfo> files)
            {
                _Files = files;
            }

            [Export("numberOfRowsInTableView:")]
            public int numberOfRowsInTableView(NSTableView table)
            {
                // The count is read again each time the table asks, so it reflects the list at the
                // last reload.
                return _Files.Count();
            }

            [Export("tableView:objectValueForTableColumn:row:")]
            public NSObject objectValueForTableColumn(NSTableView table, NSTableColumn col, int row)
            {
                // The row number comes from the count the table last read, so it stays in range
                // only while a ReloadData follows each change to the list.
                return new NSString(_Files[row].Name);
            }
        }
    }
}
