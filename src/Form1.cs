/*
 * Converts folders of .eml files, picked by checking nodes in a tree, into a single PST store or
 * into separate .eml, .msg, .mbox or .html files laid out in folders that mirror the source tree.
 * Loading a source folder builds the tree and a matching FolderCollection, with one entry per
 * node. Clicking Convert records the target and output folder, resets the failure count and the
 * set of used file names, and starts a BackgroundWorker. Its DoWork parses each checked folder,
 * copies each message's headers, attachments and body into a MapiMessage, and writes it out,
 * sending progress to Alert through Invoke on the tree control. The PST helpers must run in this
 * order: create the store, add the folder path, select that folder, add messages, close. A startup
 * check compares a saved key with the processor id reported by WMI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Aspose.Email;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using System.Linq;

namespace AlsaZa
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs on the worker thread that btnConvert_Click starts. It disables the tree, writes
        /// every checked folder in FolderCollection to the chosen target, closes the PST store if
        /// one was made, then writes the placeholder body page and re-enables the tree on the UI
        /// thread. Each message is either written or counted in failedMessages.
        /// backgroundWorker1_RunWorkerCompleted reads that count once this method returns. A target
        /// that matches none of the branches converts nothing, but the closing steps still run.
        /// </summary>
        void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            MethodInvoker callin = null;
            // Kept in the bgWorker field; the conversion loops below make no further use of it.
            bgWorker = sender as BackgroundWorker;
            // Every run keys its store under this one name in splitPST, so createSplitPST,
            // AddFolder, SetFolderPath and ClosePSTFile all address the same store; ClosePSTFile
            // removes the entry, leaving the key free for the next run.
            sourceIndex = "DEFAULT_PST";
            Thread.Sleep(500);
            // Off the UI thread, only the tree is disabled, through Invoke, which blocks until the
            // UI thread has run it; the trial-message branch below runs only when no marshalling
            // is needed.
            if (treeViewMailFolder.InvokeRequired)
            {
                treeViewMailFolder.Invoke((MethodInvoker)(() => treeViewMailFolder.Enabled = false));
            }
            else
            {
                // The trial text is set only when SelectSourceType is exactly "PST"; any other
                // value clears it to an empty string.
                if (SelectSourceType == "PST")
                {
                    Alert.trailMessage1 = "Demo Version: Only 30 Email Per Folder will be Converted ";
                }
                else { Alert.trailMessage1 = "" ; }
                // Disabling the tree stops the user from changing the checkboxes that the loops
                // below read for each folder.
                treeViewMailFolder.Enabled = false;
            }
            // An exception not caught inside a folder, such as one from listing the folder's files
            // or from building the PST folder path, reaches the catch at the end, which closes the
            // store and shows the message; folders after that one are not converted.
            try
            {
               
                // PST target: all checked folders go into one store created in the output folder,
                // each under a store folder that mirrors its path below the source root.
                if (target == ".pst")
                {                    
                    // getPSTPath makes sure the output folder exists and returns the store's file
                    // path; createSplitPST then creates the store under sourceIndex. This must
                    // happen before AddFolder or SetFolderPath, which look the store up by that
                    // key.
                    createSplitPST(getPSTPath(pstFolderName), sourceIndex);                
                    // AddFolderNode fills FolderCollection parent first, so parents are visited
                    // before their subfolders, though AddFolder creates any missing parent level
                    // anyway.
                    foreach (clsFolderList v in FolderCollection)
                    {
                        if (v.TreeNode.Checked)
                        {
                            // GetSelectedFolderMessageList appends to mailsg and Msgheader and
                            // then hands those same lists to v, so they are replaced for each
                            // folder; without this, each folder would also receive the messages of
                            // every folder before it.
                            mailsg = new List<Mime>();
                            Msgheader = new List<clsMessageHeader>();                            
                            // Parses the .eml files directly inside this folder into
                            // v.MessageList. The call is outside the per-folder try, so a folder
                            // that cannot be listed ends the whole run through the outer catch.
                            GetSelectedFolderMessageList(v);                            
                            string sourcePath = "";
                            string fullPath = "";
                        
                               
                            // GetSelectedFolderMessageList has just assigned a new list here, so
                            // this test passes whenever that call returned normally, including for
                            // a folder with no messages.
                            if (v.MessageHeaderList != null)
                            {
                                // Whatever the message count, the node's own path is used, so a
                                // single-message folder lands in its own output folder.
                                if (v.MessageHeaderList.Count == 1)
                                {                                    
                                    sourcePath = rootFolderPath;
                                    fullPath = v.TreeNode.FullPath;
                                }
                                else
                                {
                                    sourcePath = rootFolderPath;
                                    fullPath = v.TreeNode.FullPath;                                    
                                }
                            
                                // The root node's text is rootFolderPath, so removing it leaves
                                // the path below the root. For a root of C:\Mail and a node at
                                // C:\Mail\Inbox\Work this gives \Inbox\Work. For the root node
                                // itself it gives an empty string, and its messages go into the
                                // store's root folder.
                                string pstfilepath = fullPath.Replace(rootFolderPath, "");
                                // AddFolder must come first: SetFolderPath only walks existing
                                // subfolders, and this call makes sure each level of the path
                                // exists. Both run outside the inner try, so a store error here
                                // ends the run.
                                AddFolder(pstfilepath, "Container");
                                SetFolderPath(pstfilepath);

                                // Any exception from the folder's message list is swallowed here;
                                // the folder is left partly converted, with no report, and the
                                // next folder starts.
                                try
                                {
                                    // Count() is the LINQ extension over the message list; a
                                    // folder with no parsed messages skips every progress update.
                                    if (v.MessageList.Count() > 0)
                                    {
                                        MethodInvoker invoker = null;
                                        int countfile = v.MessageList.Count();
                                        // Invoke is synchronous, so the progress maximum and
                                        // status are set on the UI thread before the first message
                                        // is processed.
                                        if (treeViewMailFolder.InvokeRequired)
                                        {
                                            if (invoker == null)
                                                invoker = () =>
                                                {
                                                    Alert.ProgressMaximumValue = countfile;
                                                    Alert.prStatus = "Convert From " + @sourcePath + " : ";
                                                };
                                            treeViewMailFolder.Invoke(invoker);
                                        }
                                        else
                                        {
                                            Alert.ProgressMaximumValue = countfile;
                                            Alert.prStatus = "Convert From " + @sourcePath + " : ";
                                        }
                                        if (countfile > 0)
                                        {
                                            // counti is the 1-based position of the message in
                                            // this folder; it drives the cap, the progress value
                                            // and the status text.
                                            int counti = 0;
                                            foreach (Mime s1 in v.MessageList)
                                            {
                                                counti = counti + 1;
                                                // Unless SelectSourceType is ".pst", only the first
                                                // 30 messages of each folder are converted. counti
                                                // is raised before the test, so messages 1 to 30
                                                // pass and the loop ends at the 31st. With 45
                                                // messages, 30 are written and 15 are neither
                                                // written nor counted as failed.
                                                if (SelectSourceType != ".pst" && counti > 30)
                                                    break;

                                                // A failure on one message is counted so the rest
                                                // of the folder continues. That message is not added
                                                // nor shown in the progress bar; the count is reported
                                                // when the run completes.
                                                try
                                                {
                                                    MethodInvoker methodInvoker = null;
                                                    // A fresh MapiMessage for each source message; every
                                                    // field below is copied onto it, and a step that
                                                    // fails leaves only its own part unset.
                                                    MapiMessage outlookMessage = new MapiMessage();
                                                    string subject = "";

                                                    // With no MIME entities nothing is copied, and an
                                                    // empty MapiMessage is still added to the store.
                                                    if (s1.MimeEntities != null)
                                                    {
                                                        try
                                                        {
                                                            // Copies subject, sender, recipients and date. If it
                                                            // throws, the fields set before the failure stay,
                                                            // subject stays empty for the status text, and the
                                                            // read flag is not set.
                                                            GetMessageHeader(s1, outlookMessage);

                                                            subject = s1.MainEntity.Subject;
                                                            // Marks the converted message as already read.
                                                            outlookMessage.SetMessageFlags(MapiMessageFlags.MSGFLAG_READ);

                                                        }
                                                        catch
                                                        {
 
                                                        }
                                                        // A null Attachments array throws here, outside the
                                                        // header try, and the catch below counts the whole
                                                        // message as failed.
                                                        int mimeEntityCount2 = s1.Attachments.Length;
                                                        for (int mimeEntityIndex2 = 0; mimeEntityIndex2 < mimeEntityCount2; mimeEntityIndex2++)
                                                        {
                                                            // Attachments without a content-disposition file
                                                            // name are left out of the converted message.
                                                            if (s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName != null)
                                                            {
                                                                try
                                                                {
                                                                    // The decoded data is tried first.
                                                                    outlookMessage.Attachments.Add(s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName, s1.Attachments[mimeEntityIndex2].Data);
 
                                                                }
                                                                catch { 
                                                                    try 
                                                                {
                                                                      // If adding the decoded data throws, the encoded
                                                                      // data is tried; if that throws too, this attachment
                                                                      // is dropped silently and the message keeps its
                                                                      // other attachments.
                                                                      outlookMessage.Attachments.Add(s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName, s1.Attachments[mimeEntityIndex2].DataEncoded);
 
                                                                }
                                                                catch { }
                                                                }
                                                            }
                                                        }
                                                        // Body failures are swallowed, so a message whose
                                                        // body cannot be set is still added, with its
                                                        // headers and attachments but no body.
                                                        try
                                                        {
                                                            // The body is chosen in order of priority: the HTML
                                                            // body, then the text body, and the raw data of the
                                                            // MIME entities only when both are null.
                                                            if (s1.BodyHtml != null)
                                                            {
                                                                outlookMessage.SetBodyContent(s1.BodyHtml, BodyContentType.Html);
                                                            }
                                                            else if (s1.BodyText != null)
                                                            {
                                                                // A text body that contains an "<html" tag is stored
                                                                // with the Html content type. The test is
                                                                // case-sensitive, so "<HTML" falls through to plain
                                                                // text.
                                                                if (s1.BodyText.Contains("<html"))
                                                                {
                                                                    outlookMessage.SetBodyContent(s1.BodyText, BodyContentType.Html);
                                                                }
                                                                else
                                                                {
                                                                    outlookMessage.SetBodyContent(s1.BodyText, BodyContentType.PlainText);
                                                                }

                                                            }
                                                            else
                                                            {
                                                                // When neither body is present, each entity with
                                                                // data is set as the RTF body in turn, so the last
                                                                // such entity wins. With three entities where the
                                                                // second and third have data, the third's text is
                                                                // kept.
                                                                int mimeCount2 = s1.MimeEntities.Length;
                                                                if (mimeCount2 > 0)
                                                                {
                                                                    for (int mimeIndex2 = 0; mimeIndex2 < mimeCount2; mimeIndex2++)
                                                                    {
                                                                        MimeEntity me = s1.MimeEntities[mimeIndex2];

                                                                        if (me.Data != null)
                                                                        {
                                                                            // The entity bytes are read as UTF-8 text before
                                                                            // being passed on as RTF.
                                                                            outlookMessage.SetBodyContent(GetStrFromByteArray(me.Data), BodyContentType.Rtf);
                                                                        }
                                                                    }
                                                                }
                                                            }                                                        
                                                        }
                                                        catch
                                                        {

                                                        }

                                                    }
                                                    // pstFolder was set by SetFolderPath for this
                                                    // folder. A throw here counts the message as failed
                                                    // and skips its progress update.
                                                    pstFolder.AddMessage(outlookMessage);
                                                    // Progress moves only after a message is stored, so
                                                    // after a failed message the bar stays at the
                                                    // previous count.
                                                    if (treeViewMailFolder.InvokeRequired)
                                                    {
                                                        if (methodInvoker == null)
                                                            methodInvoker = () =>
                                                            {
                                                                Alert.ProgressValue = counti;
                                                                Alert.prStatus = "Processing Item - Number: " + counti + " Subject: " + subject + " : ";
                                                            };
                                                        treeViewMailFolder.Invoke(methodInvoker);

                                                    }
                                                    else
                                                    {
                                                        Alert.ProgressValue = counti;
                                                        Alert.prStatus = "Processing Item - Number: " + counti + " Subject: " + subject + " : ";
                                                    }
                                                }
                                                catch
                                                {
                                                    failedMessages++;
 
                                                }

                                            }

                                        }
                                    }
                                }
                                catch
                                {
                                }                               

                                // Dropping both lists lets this folder's parsed messages be freed
                                // before the next folder is parsed, since v stays in
                                // FolderCollection.
                                v.MessageList = null;
                                v.MessageHeaderList = null;      
                          
                            }
                        }          
                    }

                }
                else if (target == ".eml" || target == ".oft" || target == ".rtf") {

                    // Per-file targets: each checked folder becomes a directory below the output
                    // folder, and each message a file named from its subject. The .oft and .rtf
                    // choices share this branch and its Save call, which names every file .eml and
                    // passes no save options.
                    foreach (clsFolderList v in FolderCollection)
                    {
                        if (v.TreeNode.Checked)
                        {
                            // Replaced for each folder, for the same reason as in the PST branch.
                            mailsg = new List<Mime>();
                            Msgheader = new List<clsMessageHeader>();                            
                            // As in the PST branch, a folder that cannot be listed throws past the
                            // inner try and ends the run.
                            GetSelectedFolderMessageList(v);                            
                            string sourcePath = "";
                            string fullPath = "";
                            if (v.MessageHeaderList != null)
                            {
                                if (v.MessageHeaderList.Count == 1)
                                {                                    
                                    sourcePath = rootFolderPath;
                                    fullPath = v.TreeNode.FullPath;
                                }
                                else
                                {
                                    sourcePath = rootFolderPath;
                                    fullPath = v.TreeNode.FullPath;                                    
                                }
                           
                                // With an output folder D:\Out and a node at C:\Mail\Inbox, the
                                // path below the root is \Inbox, and joining gives D:\Out\\Inbox;
                                // the next line collapses the doubled separator to D:\Out\Inbox.
                                string Folderpath = pstFolderName + @"\" + fullPath.Replace(rootFolderPath, "");
                                // Only doubled separators after the first character are collapsed,
                                // so a network path keeps its leading "\\".
                                Folderpath = Folderpath.Substring(0, 1) + Folderpath.Substring(1).Replace(@"\\", @"\");
                                // Creates every missing level and does nothing for levels that
                                // already exist, so running the same conversion twice into one
                                // output folder does not fail here.
                                System.IO.Directory.CreateDirectory(Folderpath);

                                // A failure outside the per-message try leaves the rest of this
                                // folder unconverted, with no report.
                                try
                                {
                                    if (v.MessageList.Count() > 0)
                                    {
                                        MethodInvoker invoker = null;
                                        // The progress maximum is the full message count, even
                                        // when the cap below stops the loop early.
                                        int countfile = v.MessageList.Count();
                                        if (treeViewMailFolder.InvokeRequired)
                                        {
                                            if (invoker == null)
                                                invoker = () =>
                                                {
                                                    Alert.ProgressMaximumValue = countfile;
                                                    Alert.prStatus = "Convert From " + @sourcePath + " : ";
                                                };
                                            treeViewMailFolder.Invoke(invoker);
                                        }
                                        else
                                        {
                                            Alert.ProgressMaximumValue = countfile;
                                            Alert.prStatus = "Convert From " + @sourcePath + " : ";
                                        }
                                        if (countfile > 0)
                                        {
                                            int counti = 0;
                                            foreach (Mime s1 in v.MessageList)
                                            {
                                                counti = counti + 1;
                                                // The same cap of 30 messages per folder as in the
                                                // PST branch.
                                                if (SelectSourceType != ".pst" && counti > 30)
                                                    break;

                                                try
                                                {
                                                    MethodInvoker methodInvoker = null;
                                                    MapiMessage outlookMessage = new MapiMessage();
                                                    string subject = "";

                                                    // A message with no MIME entities skips every copy
                                                    // step, so its MapiMessage keeps whatever subject a
                                                    // new message starts with.
                                                    if (s1.MimeEntities != null)
                                                    {
                                                        try
                                                        {
                                                            // Header copy as in the PST branch;
                                                            // outlookMessage.Subject, which names the file
                                                            // below, is set only here.
                                                            GetMessageHeader(s1, outlookMessage);

                                                            subject = s1.MainEntity.Subject;
                                                     outlookMessage.SetMessageFlags(MapiMessageFlags.MSGFLAG_READ);

                                                        }
                                                        catch
                                                        {

                                                        }
                                                        int mimeEntityCount2 = s1.Attachments.Length;
                                                        for (int mimeEntityIndex2 = 0; mimeEntityIndex2 < mimeEntityCount2; mimeEntityIndex2++)
                                                        {
                                                            // Attachments without a file name are skipped here
                                                            // too.
                                                            if (s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName != null)
                                                            {
                                                                try
                                                                {
                                                                    outlookMessage.Attachments.Add(s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName, s1.Attachments[mimeEntityIndex2].Data);

                                                                }
                                                                catch
                                                                {
                                                                    try
                                                                    {
                                                                        // Second attempt with the encoded data; an
                                                                        // attachment that fails both ways is left out.
                                                                        outlookMessage.Attachments.Add(s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName, s1.Attachments[mimeEntityIndex2].DataEncoded);

                                                                    }
                                                                    catch { }
                                                                }
                                                            }
                                                        }
  
                                                        try
                                                        {
                                                            if (s1.BodyHtml != null)
                                                            {
                                                                outlookMessage.SetBodyContent(s1.BodyHtml, BodyContentType.Html);
                                                            }
                                                            else if (s1.BodyText != null)
                                                            {
                                                                // The test is case-sensitive, as in the PST branch.
                                                                if (s1.BodyText.Contains("<html"))
                                                                {
                                                                    outlookMessage.SetBodyContent(s1.BodyText, BodyContentType.Html);
                                                                }
                                                                else
                                                                {
                                                                    outlookMessage.SetBodyContent(s1.BodyText, BodyContentType.PlainText);
                                                                }

                                                            }

                                                            else
                                                            {
                                                                int mimeCount2 = s1.MimeEntities.Length;
                                                                if (mimeCount2 > 0)
                                                                {
                                                                    for (int mimeIndex2 = 0; mimeIndex2 < mimeCount2; mimeIndex2++)
                                                                    {
                                                                        MimeEntity me = s1.MimeEntities[mimeIndex2];

                                                                        // Every entity with data overwrites the body set by
                                                                        // the one before it.
                                                                        if (me.Data != null)
                                                                        {
                                                                            outlookMessage.SetBodyContent(GetStrFromByteArray(me.Data), BodyContentType.Rtf);
                                                                        }
                                                                    }
                                                                }
                                                            } 
                                                        }
                                                        catch
                                                        {

                                                        }
                                                    }
                                                
                                                    // Each character that Windows forbids in file names
                                                    // is replaced with "-" so the subject can be used as
                                                    // a file name. A null subject makes Replace throw,
                                                    // and the message is then counted as failed by the catch.
                                                    string tmpsubject = outlookMessage.Subject.Replace("/", "-").Replace(@"\", "-").Replace(":", "-").Replace("?", "-").Replace("*", "-").Replace("\"", "-").Replace("<", "-").Replace(">", "-").Replace("|", "-");
                                                    // Files are named by subject; a later message whose
                                                    // cleaned subject this run has already written in the
                                                    // folder gets " (2)", " (3)"... added by UniqueFilePath.
                                                    outlookMessage.Save(UniqueFilePath(Folderpath + @"\" + tmpsubject) + ".eml");
  
                                                    // Progress is reported only after the file has been
                                                    // saved, so a message whose save throws is counted
                                                    // as failed and not shown.
                                                    if (treeViewMailFolder.InvokeRequired)
                                                    {
                                                        if (methodInvoker == null)
                                                            methodInvoker = () =>
                                                            {
                                                                Alert.ProgressValue = counti;
                                                                Alert.prStatus = "Processing Item - Number: " + counti + " Subject: " + subject + " : ";
                                                            };
                                                        treeViewMailFolder.Invoke(methodInvoker);

                                                    }
                                                    else
                                                    {
                                                        Alert.ProgressValue = counti;
                                                        Alert.prStatus = "Processing Item - Number: " + counti + " Subject: " + subject + " : ";
                                                    }
                                                }
                                                catch
                                                {
                                                    failedMessages++;
                                                }

                                            }

                                        }

                                    }
                                }
                                catch
                                {
                                }

                                // Parsed messages are released for each folder; the folder's
                                // directory and the files already written stay on disk.
                                v.MessageList = null;
                                v.MessageHeaderList = null;      
                          
                            }
                        }            
                    }
                }
                else if (target == ".msg") {

                    // MSG target: the same folder layout and file naming as the .eml branch, but
                    // each message is saved in Outlook message format with a .msg extension.
                    foreach (clsFolderList v in FolderCollection)
                    {
                        if (v.TreeNode.Checked)
                        {
                            mailsg = new List<Mime>();
                            Msgheader = new List<clsMessageHeader>();                            
                            // Messages are parsed again for each run; nothing from a previous run
                            // is kept in v, since each folder's lists are cleared after use.
                            GetSelectedFolderMessageList(v);                            
                            string sourcePath = "";
                            string fullPath = "";
                            if (v.MessageHeaderList != null)
                            {
                                if (v.MessageHeaderList.Count == 1)
                                {                                    
                                    sourcePath = rootFolderPath;
                                    fullPath = v.TreeNode.FullPath;
                                }
                                else
                                {
                                    sourcePath = rootFolderPath;
                                    fullPath = v.TreeNode.FullPath;                                    
                                }
                           
                                // Same path building as the .eml branch: the output folder, then
                                // the node's path below the source root, with doubled separators
                                // collapsed after the first character.
                                string Folderpath = pstFolderName + @"\" + fullPath.Replace(rootFolderPath, "");
                                Folderpath = Folderpath.Substring(0, 1) + Folderpath.Substring(1).Replace(@"\\", @"\");
                                System.IO.Directory.CreateDirectory(Folderpath);

                                try
                                {
                                    if (v.MessageList.Count() > 0)
                                    {
                                        MethodInvoker invoker = null;
                                        int countfile = v.MessageList.Count();
                                        if (treeViewMailFolder.InvokeRequired)
                                        {
                                            if (invoker == null)
                                                invoker = () =>
                                                {
                                                    Alert.ProgressMaximumValue = countfile;
                                                    Alert.prStatus = "Convert From " + @sourcePath + " : ";
                                                };
                                            treeViewMailFolder.Invoke(invoker);
                                        }
                                        else
                                        {
                                            Alert.ProgressMaximumValue = countfile;
                                            Alert.prStatus = "Convert From " + @sourcePath + " : ";
                                        }
                                        if (countfile > 0)
                                        {
                                            int counti = 0;
                                            foreach (Mime s1 in v.MessageList)
                                            {
                                                counti = counti + 1;
                                                // Same cap of 30 per folder.
                                                if (SelectSourceType != ".pst" && counti > 30)
                                                    break;

                                                try
                                                {
                                                    MethodInvoker methodInvoker = null;
                                                    MapiMessage outlookMessage = new MapiMessage();
                                                    string subject = "";

                                                    if (s1.MimeEntities != null)
                                                    {
                                                        try
                                                        {
                                                            // A throw inside the header copy leaves the subject
                                                            // only partly set, and the file name below depends
                                                            // on it.
                                                            GetMessageHeader(s1, outlookMessage);

                                                            subject = s1.MainEntity.Subject;
                                                         outlookMessage.SetMessageFlags(MapiMessageFlags.MSGFLAG_READ);

                                                        }
                                                        catch
                                                        {

                                                        }
                                                    
                                                        // As in the other branches, a null attachment array
                                                        // fails the whole message through the outer
                                                        // per-message catch.
                                                        int mimeEntityCount2 = s1.Attachments.Length;
                                                        for (int mimeEntityIndex2 = 0; mimeEntityIndex2 < mimeEntityCount2; mimeEntityIndex2++)
                                                        {
                                                            if (s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName != null)
                                                            {
                                                                try
                                                                {
                                                                    outlookMessage.Attachments.Add(s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName, s1.Attachments[mimeEntityIndex2].Data);

                                                                }
                                                                catch
                                                                {
                                                                    try
                                                                    {
                                                                        outlookMessage.Attachments.Add(s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName, s1.Attachments[mimeEntityIndex2].DataEncoded);

                                                                    }
                                                                    catch { }
                                                                
                                                                }
                                                            }

                                                        }

 
                                                        try
                                                        {
                                                            // HTML body first, then text body, then entity data
                                                            // as RTF.
                                                            if (s1.BodyHtml != null)
                                                        {
                                                                outlookMessage.SetBodyContent(s1.BodyHtml, BodyContentType.Html);
                                                        }
                                                        else if (s1.BodyText != null)
                                                        {
                                                            if (s1.BodyText.Contains("<html"))
                                                            {
                                                                outlookMessage.SetBodyContent(s1.BodyText, BodyContentType.Html);
                                                            }
                                                            else
                                                            {
                                                                outlookMessage.SetBodyContent(s1.BodyText, BodyContentType.PlainText);
                                                            }

                                                        }
                                                        else
                                                        {
                                                            int mimeCount2 = s1.MimeEntities.Length;
                                                            if (mimeCount2 > 0)
                                                            {
                                                                for (int mimeIndex2 = 0; mimeIndex2 < mimeCount2; mimeIndex2++)
                                                                {
                                                                    MimeEntity me = s1.MimeEntities[mimeIndex2];

                                                                    if (me.Data != null)
                                                                    {
                                                                        outlookMessage.SetBodyContent(GetStrFromByteArray(me.Data), BodyContentType.Rtf);
                                                                    }
                                                                }
                                                            }
                                                        }                                                        
                                                    
                                                        }
                                                        catch
                                                        {

                                                        }
                                                    }
                        
                                                    // Same file-name cleaning and numbering as the other
                                                    // per-file targets.
                                                    string tmpsubject = outlookMessage.Subject.Replace("/", "-").Replace(@"\", "-").Replace(":", "-").Replace("?", "-").Replace("*", "-").Replace("\"", "-").Replace("<", "-").Replace(">", "-").Replace("|", "-");
                                                    // UniqueFilePath reserves the name before Save runs,
                                                    // so a save that throws keeps that name taken for
                                                    // the rest of the run, and the next message with the
                                                    // same subject gets the next number.
                                                    outlookMessage.Save(UniqueFilePath(Folderpath + @"\" + tmpsubject) + ".msg", Aspose.Email.SaveOptions.CreateSaveOptions(MailMessageSaveType.OutlookMessageFormat));
   
                                                    // Status and progress are set on the UI thread only
                                                    // after the .msg file is written.
                                                    if (treeViewMailFolder.InvokeRequired)
                                                    {
                                                        if (methodInvoker == null)
                                                            methodInvoker = () =>
                                                            {
                                                                Alert.ProgressValue = counti;
                                                                Alert.prStatus = "Processing Item - Number: " + counti + " Subject: " + subject + " : ";
                                                            };
                                                        treeViewMailFolder.Invoke(methodInvoker);

                                                    }
                                                    else
                                                    {
                                                        Alert.ProgressValue = counti;
                                                        Alert.prStatus = "Processing Item - Number: " + counti + " Subject: " + subject + " : ";
                                                    }


                                                }
                                                catch
                                                {
                                                    failedMessages++;
                                                }

                                            }

                                        }

                                    }
                                }
                                catch
                                {
                                }

                                // Lists cleared so the folder's parsed messages can be freed
                                // before the next folder.
                                v.MessageList = null;
                                v.MessageHeaderList = null;      
                          
                            }
                        }            
                    }
                }
                else if (target == ".mbox") {

                    // MBOX target: each message is written to its own .mbox file rather than into
                    // one mailbox file per folder.
                    foreach (clsFolderList v in FolderCollection)
                    {
                        if (v.TreeNode.Checked)
                        {
                            mailsg = new List<Mime>();
                            Msgheader = new List<clsMessageHeader>();                            
                            GetSelectedFolderMessageList(v);                            
                            string sourcePath = "";
                            string fullPath = "";
                            if (v.MessageHeaderList != null)
                            {
                                if (v.MessageHeaderList.Count == 1)
                                {                                    
                                    sourcePath = rootFolderPath;
                                    fullPath = v.TreeNode.FullPath;
                                }
                                else
                                {
                                    sourcePath = rootFolderPath;
                                    fullPath = v.TreeNode.FullPath;                                    
                                }
                           
                                // The mirrored output directory is built in the same way as in the
                                // .eml branch.
                                string Folderpath = pstFolderName + @"\" + fullPath.Replace(rootFolderPath, "");
                                Folderpath = Folderpath.Substring(0, 1) + Folderpath.Substring(1).Replace(@"\\", @"\");
                                System.IO.Directory.CreateDirectory(Folderpath);

                                try
                                {
                                    if (v.MessageList.Count() > 0)
                                    {
                                        MethodInvoker invoker = null;
                                        int countfile = v.MessageList.Count();
                                        if (treeViewMailFolder.InvokeRequired)
                                        {
                                            if (invoker == null)
                                                invoker = () =>
                                                {
                                                    Alert.ProgressMaximumValue = countfile;
                                                    Alert.prStatus = "Convert From " + @sourcePath + " : ";
                                                };
                                            treeViewMailFolder.Invoke(invoker);
                                        }
                                        else
                                        {
                                            Alert.ProgressMaximumValue = countfile;
                                            Alert.prStatus = "Convert From " + @sourcePath + " : ";
                                        }
                                        if (countfile > 0)
                                        {
                                            int counti = 0;
                                            foreach (Mime s1 in v.MessageList)
                                            {
                                                counti = counti + 1;
                                                // Same cap of 30 per folder.
                                                if (SelectSourceType != ".pst" && counti > 30)
                                                    break;

                                                try
                                                {
                                                    MethodInvoker methodInvoker = null;
                                                    MapiMessage outlookMessage = new MapiMessage();
                                                    string subject = "";

                                                    if (s1.MimeEntities != null)
                                                    {
                                                        try
                                                        {
                                                            // Header copy, as in the other branches; a throw
                                                            // here leaves the subject used for the file name
                                                            // unset or partly set.
                                                            GetMessageHeader(s1, outlookMessage);
                                                            subject = s1.MainEntity.Subject;
                                                       outlookMessage.SetMessageFlags(MapiMessageFlags.MSGFLAG_READ);

                                                        }
                                                        catch
                                                        {

                                                        }
                    
                                                        int mimeEntityCount2 = s1.Attachments.Length;
                                                        for (int mimeEntityIndex2 = 0; mimeEntityIndex2 < mimeEntityCount2; mimeEntityIndex2++)
                                                        {
                                                            if (s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName != null)
                                                            {
                                                                try
                                                                {
                                                                    outlookMessage.Attachments.Add(s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName, s1.Attachments[mimeEntityIndex2].Data);
                                                                }
                                                                catch
                                                                {
                                                                    try
                                                                    {
                                                                        outlookMessage.Attachments.Add(s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName, s1.Attachments[mimeEntityIndex2].DataEncoded);
                                                                    }
                                                                    catch { }
                                                              
                                                                }
                                                            }
                                                        }

                                                         try
                                                        {
                                                            // Body priority is the same as in the other
                                                            // branches.
                                                            if (s1.BodyHtml != null)
                                                            {
                                                                outlookMessage.SetBodyContent(s1.BodyHtml, BodyContentType.Html);
                                                            }
                                                            else if (s1.BodyText != null)
                                                            {
                                                                if (s1.BodyText.Contains("<html"))
                                                                {
                             
                                                                    outlookMessage.SetBodyContent(s1.BodyText, BodyContentType.Html);
                                                                }
                                                                else
                                                                {
                                                                    outlookMessage.SetBodyContent(s1.BodyText, BodyContentType.PlainText);
                                                                }

                                                            }

                                                            else
                                                            {
                                                                int mimeCount2 = s1.MimeEntities.Length;
                                                                if (mimeCount2 > 0)
                                                                {
                                                                    for (int mimeIndex2 = 0; mimeIndex2 < mimeCount2; mimeIndex2++)
                                                                    {
                                                                        MimeEntity me = s1.MimeEntities[mimeIndex2];

                                                                        if (me.Data != null)
                                                                        {
                                                                            // With no HTML or text body, the last entity that
                                                                            // has data becomes the RTF body.
                                                                            outlookMessage.SetBodyContent(GetStrFromByteArray(me.Data), BodyContentType.Rtf);
                                                                        }
                                                                    }
                                                                }
                                                            }                                                        
                                                    
                                                        }
                                                        catch
                                                        {

                                                        }
                                                    }
                                                
                                                    string tmpsubject = outlookMessage.Subject.Replace("/", "-").Replace(@"\", "-").Replace(":", "-").Replace("?", "-").Replace("*", "-").Replace("\"", "-").Replace("<", "-").Replace(">", "-").Replace("|", "-");
                                                    // Saved in mbox format; the numbering from
                                                    // UniqueFilePath also keeps two messages with the
                                                    // same subject from sharing one file name.
                                                    outlookMessage.Save(UniqueFilePath(Folderpath + @"\" + tmpsubject) + ".mbox", Aspose.Email.SaveOptions.CreateSaveOptions(MailMessageSaveType.MboxFormat));
 
                                                    if (treeViewMailFolder.InvokeRequired)
                                                    {
                                                        if (methodInvoker == null)
                                                            methodInvoker = () =>
                                                            {
                                                                Alert.ProgressValue = counti;
                                                                Alert.prStatus = "Processing Item - Number: " + counti + " Subject: " + subject + " : ";
                                                            };
                                                        treeViewMailFolder.Invoke(methodInvoker);

                                                    }
                                                    else
                                                    {
                                                        Alert.ProgressValue = counti;
                                                        Alert.prStatus = "Processing Item - Number: " + counti + " Subject: " + subject + " : ";
                                                    }


                                                }
                                                catch
                                                {
                                                    failedMessages++;
                                                }

                                            }

                                        }

                                    }
                                }
                                catch
                                {
                                }                               

                                // Parsed messages of this folder are released once its files are
                                // written.
                                v.MessageList = null;
                                v.MessageHeaderList = null;      
                          
                            }
                        }                 
                    }

                }
                else if (target == ".html") {

                    // HTML target: the same layout and naming, with each message written as an
                    // .html file.
                    foreach (clsFolderList v in FolderCollection)
                    {
                        if (v.TreeNode.Checked)
                        {
                            mailsg = new List<Mime>();
                            Msgheader = new List<clsMessageHeader>();                            
                            GetSelectedFolderMessageList(v);                            
                            string sourcePath = "";
                            string fullPath = "";
                            if (v.MessageHeaderList != null)
                            {
                                if (v.MessageHeaderList.Count == 1)
                                {                                    
                                    sourcePath = rootFolderPath;
                                    fullPath = v.TreeNode.FullPath;
                                }
                                else
                                {
                                    sourcePath = rootFolderPath;
                                    fullPath = v.TreeNode.FullPath;                                    
                                }
                           
                                string Folderpath = pstFolderName + @"\" + fullPath.Replace(rootFolderPath, "");
                                Folderpath = Folderpath.Substring(0, 1) + Folderpath.Substring(1).Replace(@"\\", @"\");
                                System.IO.Directory.CreateDirectory(Folderpath);

                                try
                                {
                                    // A folder with no parsed messages creates its directory but
                                    // writes no files.
                                    if (v.MessageList.Count() > 0)
                                    {
                                        MethodInvoker invoker = null;
                                        int countfile = v.MessageList.Count();
                                        if (treeViewMailFolder.InvokeRequired)
                                        {
                                            if (invoker == null)
                                                invoker = () =>
                                                {
                                                    Alert.ProgressMaximumValue = countfile;
                                                    Alert.prStatus = "Convert From " + @sourcePath + " : ";
                                                };
                                            treeViewMailFolder.Invoke(invoker);
                                        }
                                        else
                                        {
                                            Alert.ProgressMaximumValue = countfile;
                                            Alert.prStatus = "Convert From " + @sourcePath + " : ";
                                        }
                                        if (countfile > 0)
                                        {
                                            int counti = 0;
                                            foreach (Mime s1 in v.MessageList)
                                            {
                                                counti = counti + 1;
                                                // Same cap of 30 per folder.
                                                if (SelectSourceType != ".pst" && counti > 30)
                                                    break;

                                                try
                                                {
                                                    MethodInvoker methodInvoker = null;
                                                    MapiMessage outlookMessage = new MapiMessage();
                                                    string subject = "";

                                                    if (s1.MimeEntities != null)
                                                    {
                                                        try
                                                        {
                                                            // Header copy as in the other branches.
                                                            GetMessageHeader(s1, outlookMessage);

                                                            subject = s1.MainEntity.Subject;
                                                     outlookMessage.SetMessageFlags(MapiMessageFlags.MSGFLAG_READ);

                                                        }
                                                        catch
                                                        {

                                                        }
                                                    
                                                        int mimeEntityCount2 = s1.Attachments.Length;
                                                        for (int mimeEntityIndex2 = 0; mimeEntityIndex2 < mimeEntityCount2; mimeEntityIndex2++)
                                                        {
                                                            if (s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName != null)
                                                            {
                                                                try
                                                                { 
                                                                    outlookMessage.Attachments.Add(s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName, s1.Attachments[mimeEntityIndex2].Data);
                                                                }
                                                                catch
                                                                {
                                                                    try
                                                                    {
                                                                        outlookMessage.Attachments.Add(s1.Attachments[mimeEntityIndex2].ContentDisposition_FileName, s1.Attachments[mimeEntityIndex2].DataEncoded);
                                                                    }
                                                                    catch { }                                                               
                                                                }
                                                            }
                                                        }

                                                        try
                                                        {
                                                            // HTML body first, then text, then entity data as
                                                            // RTF.
                                                            if (s1.BodyHtml != null)
                                            {
                                                                outlookMessage.SetBodyContent(s1.BodyHtml, BodyContentType.Html);
                                            }
                                            else if (s1.BodyText != null)
                                            {
                                                if (s1.BodyText.Contains("<html"))
                                                {
                                                    outlookMessage.SetBodyContent(s1.BodyText, BodyContentType.Html);
                                                }
                                                else
                                                {
                                                    outlookMessage.SetBodyContent(s1.BodyText, BodyContentType.PlainText);
                                                }

                                            }
                                            else
                                            {
                                                int mimeCount2 = s1.MimeEntities.Length;
                                                if (mimeCount2 > 0)
                                                {
                                                    for (int mimeIndex2 = 0; mimeIndex2 < mimeCount2; mimeIndex2++)
                                                    {
                                                        MimeEntity me = s1.MimeEntities[mimeIndex2];

                                                        if (me.Data != null)
                                                        {
                                                            outlookMessage.SetBodyContent(GetStrFromByteArray(me.Data), BodyContentType.Rtf);
                                                        }
                                                    }
                                                }
                                            }                                                        
                                                    
                                                        }
                                                        catch
                                                        {

                                                        }
                                                     }
                                                
                                                    string tmpsubject = outlookMessage.Subject.Replace("/", "-").Replace(@"\", "-").Replace(":", "-").Replace("?", "-").Replace("*", "-").Replace("\"", "-").Replace("<", "-").Replace(">", "-").Replace("|", "-");
                                                    // Each message's file gets the .html extension and
                                                    // the HTML save type; the name is reserved in
                                                    // savedFiles as for the other per-file targets.
                                                    outlookMessage.Save(UniqueFilePath(Folderpath + @"\" + tmpsubject) +".html", Aspose.Email.SaveOptions.CreateSaveOptions(MailMessageSaveType.HtmlFormat));
  
                                                    // Progress for this message is shown only after its
                                                    // file is written.
                                                    if (treeViewMailFolder.InvokeRequired)
                                                    {
                                                        if (methodInvoker == null)
                                                            methodInvoker = () =>
                                                            {
                                                                Alert.ProgressValue = counti;
                                                                Alert.prStatus = "Processing Item - Number: " + counti + " Subject: " + subject + " : ";
                                                            };
                                                        treeViewMailFolder.Invoke(methodInvoker);

                                                    }
                                                    else
                                                    {
                                                        Alert.ProgressValue = counti;
                                                        Alert.prStatus = "Processing Item - Number: " + counti + " Subject: " + subject + " : ";
                                                    }
                                                }
                                                catch
                                                {
                                                    failedMessages++;
                                                }

                                            }

                                        }

                                    }
                                }
                                catch
                                {
                                }                               

                                // Lists released before the next folder is parsed.
                                v.MessageList = null;
                                v.MessageHeaderList = null;
                            }
                        }
   
                    }

                }

                // The PST is closed after every folder has been written. If an exception
                // escapes to the outer catch, that catch closes it.
                if (target == ".pst")
                {
                    // Closing disposes the store and removes it from splitPST, so the next run's
                    // createSplitPST fills the same key again.
                    ClosePSTFile();
                }
            }
            
            catch (Exception ex)
            {
                // A run that fails part way still closes the store, so the PST file written so far
                // is not left open.
                if (target == ".pst")
                {
                    ClosePSTFile();
                }
                // Shown from the worker thread; the method then goes on to the closing steps
                // below, including re-enabling the tree.
                MessageBox.Show(ex.Message);
            }

            // The placeholder page is rewritten after every run, whether it succeeded, failed or
            // matched no target, and the viewer is pointed at it.
            string tempbodysavepath = applicationPath + @"\temp\BodyEmpty.txt";
                  if (System.IO.File.Exists(tempbodysavepath))
                   {
            System.IO.File.Delete(tempbodysavepath);
                   }
  
                  // UTF-8 writer with append off, so the file holds only this one snippet.
                  using(StreamWriter sw = new StreamWriter(tempbodysavepath, false, UTF8Encoding.UTF8))
            {
               sw.Write(@"<body><p align=""center"">This mail body contains only attachments</p></body>");
               // Close inside the using block leaves the file complete before the viewer loads it;
               // the later dispose of the closed writer does nothing further.
               sw.Close();

                // The viewer and tree are updated on the UI thread; Invoke blocks until both are
                // done, so RunWorkerCompleted runs with the tree already enabled.
                if (treeViewMailFolder.InvokeRequired)
                {
                    if(callin==null)
                    callin = () =>
                    {
                        if (tempbodysavepath != "" && System.IO.File.Exists(tempbodysavepath))
                        {
                            // Building a Uri from the absolute local path gives a file URI for the
                            // viewer.
                            EmailViewer.Url = new Uri(tempbodysavepath);
                        }
                        // Re-enabling the tree is the last step of the run, so the user can change
                        // the selection again.
                        treeViewMailFolder.Enabled = true;
                    };
                    treeViewMailFolder.Invoke(callin);
                  
                }
                else
                {
                    if (tempbodysavepath != "" && System.IO.File.Exists(tempbodysavepath))
                    {
                        EmailViewer.Url = new Uri(tempbodysavepath);
                    }
                    treeViewMailFolder.Enabled = true;
                }
            }
        
        }

        /// <summary>
        /// The target extension chosen in cmbTarget, such as ".pst" or ".msg"; DoWork picks its
        /// branch by exact, case-sensitive comparison.
        /// </summary>
        string target;
        /// <summary>
        /// The output folder from txtOutputFolder. For the PST target the store file is created
        /// inside it; for the other targets the mirrored folders are created below it.
        /// </summary>
        string pstFolderName;
        /// <summary>
        /// The source folder the tree was loaded from. It is the root node's text and is cut from
        /// node paths to get each folder's path below the root.
        /// </summary>
        string rootFolderPath;
        /// <summary>
        /// Set to ".eml" by btnLoadFolder_Click. DoWork converts at most 30 messages per folder
        /// unless this is ".pst", and sets the trial text only when it is "PST".
        /// </summary>
        string SelectSourceType;
        /// <summary>
        /// The key of the current store in splitPST, set by DoWork at the start of each run.
        /// </summary>
        string sourceIndex;
        /// <summary>
        /// The program's startup folder; the activation key and the temp folder are read and
        /// written here.
        /// </summary>
        string applicationPath;
        BackgroundWorker bgWorker;
        /// <summary>
        /// One entry per tree node, parent before children, filled by AddFolderNode; during a run
        /// each entry links a node to its parsed messages.
        /// </summary>
        internal List<clsFolderList> FolderCollection = new List<clsFolderList>();
        /// <summary>
        /// Working list filled by GetSelectedFolderMessageList for the current folder; that
        /// folder's entry then owns it until DoWork clears it.
        /// </summary>
        List<Mime> mailsg;
        List<clsMessageHeader> Msgheader;
        /// <summary>
        /// The store folder that AddMessage writes into, set by SetFolderPath for each folder of
        /// the PST target.
        /// </summary>
        FolderInfo pstFolder;
        /// <summary>
        /// Open stores by key; ClosePSTFile removes an entry before disposing it.
        /// </summary>
        Dictionary<string, PersonalStorage> splitPST = new Dictionary<string, PersonalStorage>();
        string vkby1diY1N;
        /// <summary>
        /// Messages that threw during the current run, reset by btnConvert_Click and reported by
        /// RunWorkerCompleted. Messages skipped by the cap of 30 are not counted.
        /// </summary>
        int failedMessages;
        /// <summary>
        /// File paths, without extension, used in this run. Case is ignored because Windows file
        /// names are not case-sensitive, so subjects Report and REPORT in one folder become Report
        /// and REPORT (2).
        /// </summary>
        HashSet<string> savedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Product details; its pd_title names the PST file in getPSTPath.
        /// </summary>
        clsProductDetails LU1yWYbIss = new clsProductDetails();

        /// <summary>
        /// Sets up the form, records the startup folder and makes sure the temp folder exists
        /// before software_activation_check runs.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            applicationPath = Application.StartupPath;
            // DoWork writes temp\BodyEmpty.txt here after every run.
            Directory.CreateDirectory(applicationPath + @"\temp");
            software_activation_check();
        }

        /// <summary>
        /// The licence check: true only when the activation key saved beside the program is the
        /// one for this machine.
        /// </summary>
        bool software_activation()
        {
            // The key file must be in the startup folder; if it is missing, the check fails at
            // once.
            string keyPath = applicationPath + @"\activation.key";
            if (!File.Exists(keyPath))
                return false;
            try
            {
                string machineId = "";
                // Asks WMI for the ProcessorId of each processor and joins them in the order
                // returned, with no separator, so on a machine with two processors the id is the
                // two values run together.
                using (var searcher = new System.Management.ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
                    foreach (System.Management.ManagementObject processor in searcher.Get())
                        machineId += processor["ProcessorId"];
                // An empty id, as when no processor reports one, never passes. The key text is
                // trimmed, so a trailing newline in the file does not matter, but the comparison
                // is case-sensitive.
                return machineId != "" && File.ReadAllText(keyPath).Trim() == machineId;
            }
            catch
            {
                // A WMI error or an unreadable key file counts as not activated instead of
                // stopping the program.
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the tree from the folder in txtSourceFolder. The root node's text is the full
        /// path, which is what lets DoWork and GetSelectedFolderMessageList use TreeNode.FullPath
        /// as a disk path.
        /// </summary>
        void btnLoadFolder_Click(object sender, EventArgs e)
        {
            rootFolderPath = txtSourceFolder.Text;
            // With this value, DoWork applies its cap of 30 messages per folder.
            SelectSourceType = ".eml";
            // A new list, so entries from an earlier load are dropped; AddFolderNode only appends.
            FolderCollection = new List<clsFolderList>();
            SourceTree_BeginUpdate();
            try
            {
                // If the folder cannot be read, the message box shows the error and the tree stays
                // empty; FolderCollection may still hold entries whose nodes never reach the tree.
                treeViewMailFolder.Nodes.Clear();
                treeViewMailFolder.Nodes.Add(AddFolderNode(rootFolderPath, rootFolderPath));
                treeViewMailFolder.ExpandAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            SourceTree_EndUpdate();
        }

        /// <summary>A node for the folder and, below it, one for each of its subfolders.</summary>
        TreeNode AddFolderNode(string text, string path)
        {
            // Depth-first and parent first: a folder's entry is added to FolderCollection before
            // those of its subfolders. Subfolders are visited in sorted order of their full paths.
            // Subfolder nodes are named by their folder name, so joining node texts with a
            // backslash separator rebuilds the disk path.
            TreeNode node = new TreeNode(text);
            FolderCollection.Add(new clsFolderList { TreeNode = node });
            // Directory.GetDirectories throws on an unreadable folder, and the exception runs up
            // to the catch in btnLoadFolder_Click.
            foreach (string subFolder in Directory.GetDirectories(path).OrderBy(d => d))
                node.Nodes.Add(AddFolderNode(Path.GetFileName(subFolder), subFolder));
            return node;
        }

        /// <summary>
        /// Captures the target and output folder on the UI thread, resets per-run state and starts
        /// the worker. RunWorkerAsync throws if the worker is still busy with a previous run.
        /// </summary>
        void btnConvert_Click(object sender, EventArgs e)
        {
            target = (string)cmbTarget.SelectedItem;
            pstFolderName = txtOutputFolder.Text;
            // Reset before the run, so the completion message counts only this run's failures.
            failedMessages = 0;
            // Cleared so file numbering starts again with each run; files already written by an
            // earlier run are not taken into account.
            savedFiles.Clear();
            settrialmessage();
            Worker_Begin();
            backgroundWorker1.RunWorkerAsync();
        }

        /// <summary>
        /// Raised on the UI thread after DoWork returns, so failedMessages is read only after the
        /// worker has finished writing it.
        /// </summary>
        void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Worker_Complete();
            // No message is shown when every attempted message was written; messages left out by
            // the cap are not included.
            if (failedMessages > 0)
                MessageBox.Show(failedMessages + " message(s) could not be converted.");
        }

        /// <summary>Parses each .eml file directly in the folder; a file that does not parse is skipped.</summary>
        void GetSelectedFolderMessageList(clsFolderList v)
        {
            // Lists only the files directly in the folder, not in its subfolders, which have their
            // own nodes. With a three-letter extension in the pattern, Windows file search can
            // also match longer extensions that begin with .eml.
            foreach (string file in Directory.GetFiles(v.TreeNode.FullPath, "*.eml"))
            {
                try
                {
                    // A file that throws while parsing is skipped without being counted as failed,
                    // and no header entry is added for it, so both lists stay the same length.
                    mailsg.Add(Mime.Parse(file));
                    // An empty header object for each message; DoWork uses this list only for its
                    // null test and its count.
                    Msgheader.Add(new clsMessageHeader());
                }
                catch
                {
                }
            }
            // The caller's lists are handed over as they are, so DoWork must give mailsg and
            // Msgheader new lists before each folder.
            v.MessageList = mailsg;
            v.MessageHeaderList = Msgheader;
        }

        /// <summary>
        /// Copies the main entity's headers onto the message in order: subject, sender, recipients,
        /// copy recipients, date. A null main entity throws at the first line and leaves the
        /// message unchanged.
        /// </summary>
        void GetMessageHeader(Mime mime, MapiMessage outlookMessage)
        {
            outlookMessage.Subject = mime.MainEntity.Subject;
            outlookMessage.From = mime.MainEntity.From;
            outlookMessage.To = mime.MainEntity.To;
            outlookMessage.Cc = mime.MainEntity.Cc;
            outlookMessage.Date = mime.MainEntity.Date;
        }

        /// <summary>
        /// Decodes as UTF-8; byte sequences that are not valid UTF-8 become replacement characters
        /// instead of throwing.
        /// </summary>
        string GetStrFromByteArray(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Creates the output folder if needed and returns the store path: the output folder, a
        /// backslash, pd_title and .pst.
        /// </summary>
        string getPSTPath(string folder)
        {
            Directory.CreateDirectory(folder);
            return folder + @"\" + LU1yWYbIss.pd_title + ".pst";
        }

        void createSplitPST(string path, string index)
        {
            // Assigning by key replaces any store already held under that key in the dictionary.
            splitPST[index] = PersonalStorage.Create(path);
        }

        /// <summary>Makes each missing level of a path such as \Inbox\Work in the store.</summary>
        void AddFolder(string path, string containerClass)
        {
            // Starts at the store root and, for each name, reuses the subfolder if it exists or
            // adds it. For \Inbox\Work it finds or adds Inbox under the root, then Work under
            // Inbox; an empty path adds nothing.
            FolderInfo folder = splitPST[sourceIndex].RootFolder;
            foreach (string name in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                folder = folder.GetSubFolder(name) ?? folder.AddSubFolder(name, containerClass);
        }

        /// <summary>
        /// Walks the same names from the root to set pstFolder. It only looks up existing
        /// subfolders, so AddFolder must have run on the same path first.
        /// </summary>
        void SetFolderPath(string path)
        {
            pstFolder = splitPST[sourceIndex].RootFolder;
            foreach (string name in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                pstFolder = pstFolder.GetSubFolder(name);
        }

        /// <summary>Closes the open store, if any; it is taken out first, so a close that throws is not repeated.</summary>
        void ClosePSTFile()
        {
            PersonalStorage store;
            // sourceIndex must still hold this run's key when this is called; a missing entry
            // makes the call do nothing.
            if (splitPST.TryGetValue(sourceIndex, out store))
            {
                splitPST.Remove(sourceIndex);
                store.Dispose();
            }
        }

        /// <summary>The path, or the path with " (2)", " (3)"... added when this run has already written it.</summary>
        string UniqueFilePath(string path)
        {
            // Tries the path as given, then with (2), (3) and so on, until HashSet.Add accepts a
            // name not yet used in this run; the accepted name stays reserved. For three messages
            // with the subject Hi this gives Hi, Hi (2) and Hi (3).
            string unique = path;
            // Each candidate is built from the bare path, so a name never gets two suffixes such
            // as Hi (2) (3).
            for (int n = 2; !savedFiles.Add(unique); n++)
                unique = path + " (" + n + ")";
            return unique;
        }
    }
}
