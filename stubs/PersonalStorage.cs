// Plain stand-in for the mail library's PST store, which is not to be used here (paid licence);
// no served package writes PST, so this is not an Outlook PST writer. The file is made when the
// store is created; closing the store writes into it one line per folder,
// "Folder: <path> (<class>)", a blank line, then each message as an mbox entry in EML form whose
// X-Folder header names its folder's path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public class PersonalStorage : IDisposable
    {
        readonly FileStream stream;
        internal readonly List<FolderInfo> Folders = new List<FolderInfo>();

        PersonalStorage(string fileName)
        {
            stream = File.Create(fileName);
            RootFolder = new FolderInfo(this, "", null);
        }

        public static PersonalStorage Create(string fileName)
        {
            return new PersonalStorage(fileName);
        }

        public FolderInfo RootFolder { get; }

        public void Dispose()
        {
            using (stream)
            {
                var folderLines = string.Concat(Folders.Skip(1).Select(f => "Folder: " + f.Path + " (" + f.ContainerClass + ")\n")) + "\n";
                var bytes = Encoding.UTF8.GetBytes(folderLines);
                stream.Write(bytes, 0, bytes.Length);
                foreach (var folder in Folders)
                    foreach (var message in folder.Messages)
                        message.WriteMbox(stream, folder.Path);
            }
        }
    }

    public class FolderInfo
    {
        readonly PersonalStorage store;
        internal readonly string Path;
        internal readonly string ContainerClass;
        internal readonly List<MapiMessage> Messages = new List<MapiMessage>();

        internal FolderInfo(PersonalStorage store, string path, string containerClass)
        {
            this.store = store;
            Path = path;
            ContainerClass = containerClass;
            store.Folders.Add(this);
        }

        public FolderInfo GetSubFolder(string name)
        {
            return store.Folders.FirstOrDefault(f => f.Path == Path + @"\" + name);
        }

        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            return new FolderInfo(store, Path + @"\" + name, containerClass);
        }

        public void AddMessage(MapiMessage message)
        {
            Messages.Add(message);
        }
    }
}
