using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

#pragma warning disable 649

namespace Common
{
    [Serializable()]
    public class ShareACL
    {
        public string ShareId;
        public ACLType AclType;
        public ShareShareRights ShareShareRights;
        public FileShareRights FileShareRights;

        /// <summary>
        /// Token Id - This tell if it applies to All or a userId or a GroupId
        /// </summary>
        public string AclToken;
        public string ByUserId;
        public override bool Equals(object obj)
        {
            // Equality compares only ShareId, so two ACLs for different tokens or rights on the
            // same share count as equal, and List.Contains or Remove will match the first ACL for
            // that share. A null or a non-ShareACL argument is not equal. GetHashCode is not
            // overridden to match, so hash-based collections will not follow this equality.
            var other = obj as ShareACL;
            return other != null && other.ShareId == this.ShareId;
        }

        /// <summary>
        /// Maps a per-user ACL to a ShareACL, with the user's id as AclToken. A null input gives
        /// null rather than an exception, so callers must check the result.
        /// </summary>
        public static ShareACL ToShareAcl(UserAcl acl)
        {
            ShareACL shareAcl = null;
            if (acl != null)
            {
                shareAcl = new ShareACL();

                shareAcl.AclType = acl.AclType;
                shareAcl.ByUserId = acl.ByUserId;
                shareAcl.FileShareRights = acl.FileRights;
                shareAcl.ShareId = acl.ShareId;
                shareAcl.ShareShareRights = acl.ShareRights;
                shareAcl.AclToken = acl.UserId;
            }
            return shareAcl;

        }

        /// <summary>
        /// Maps a group ACL to a ShareACL, with the group id as AclToken. GroupAcl has no granting
        /// user, so ByUserId is always set to the fixed string "Admin". A null input gives null.
        /// </summary>
        public static ShareACL ToShareAcl(GroupAcl acl)
        {
            ShareACL shareAcl = null;
            if (acl != null)
            {
                shareAcl = new ShareACL();

                shareAcl.AclType = acl.AclType;
                shareAcl.ByUserId = "Admin";
                shareAcl.FileShareRights = acl.FileRights;
                shareAcl.ShareId = acl.ShareId;
                shareAcl.ShareShareRights = acl.ShareRights;
                shareAcl.AclToken = acl.GroupId;
            }
            return shareAcl;

        }



    }
    public class UserAcl
    {
        public string UserAclId { get; set; }
        public string UserId { get; set; }
        public string ShareId { get; set; }
        public ShareShareRights ShareRights { get; set; }
        public FileShareRights FileRights { get; set; }
        public ACLType AclType { get; set; }
        public DateTime Date { get; set; }
        public string ByUserId { get; set; }
    }
    public class GroupAcl
    {
        public string RelationId { get; set; }
        public string GroupId { get; set; }
        public string ShareId { get; set; }
        public ShareShareRights ShareRights { get; set; }
        public FileShareRights FileRights { get; set; }
        public ACLType AclType { get; set; }
    }

    /// <summary>
    /// Payload for a toast notification. Data1 to Data3 are untyped string slots whose meaning
    /// depends on ToastEventType.
    /// </summary>
    public class ToastEvent
    {

        public ToastEventType ToastEventType { get; set; }


        public VirtualFile VirtualFile;
        public bool IsFromNetwork { get; set; }

        public ToastHandleType HandleType { get; set; }

        public String MessageId;

        public string Data1;

        public string Data2;

        public string Data3;

        public int Timer;
    }

    /// <summary>
    /// One local change waiting to be sent. OldName is only meaningful for events that carry a
    /// previous name, and Transmitting marks an entry already in flight.
    /// </summary>
    [Serializable()]
    public class LocalJournal
    {
        public ClientJournalEventType LocalJournalType;
        public DateTime JournalCreate;
        public string OldName;
        public bool Transmitting;
        public string UploadUrl;
        public VirtualFile vFile;
    }
    /// <summary>
    /// The child list of a directory together with a forward-only cursor. mIndex is NonSerialized,
    /// so a deserialized context always restarts enumeration at 0.
    /// </summary>
    [Serializable()]
    public class DirectoryEnumerationContext
    {
        public List<VirtualFile> mFileList;
        [NonSerialized]private int mIndex;
        public DirectoryEnumerationContext()
        {
            mFileList = new List<VirtualFile>();
        }
        /// <summary>
        /// Returns each child once per pass. At the end of the list it sets vfile to null and
        /// returns false without resetting, so later calls keep returning false until
        /// ResetEnumeration runs.
        /// </summary>
        public bool GetNextFile(ref VirtualFile vfile)
        {
            bool rc = false;

            if (mIndex < mFileList.Count)
            {
                vfile = mFileList[mIndex];
                mIndex++;
                rc = true;
            }
            else
            {
                vfile = null;
            }
            return rc;
        }

        /// <summary>
        /// Case-insensitive match on PublicName, returning the first hit. A null FileName matches
        /// only a child with a null PublicName.
        /// </summary>
        public bool GetFile(string FileName, ref VirtualFile vfile)
        {
            int safety = 0;
            while (true)
            {
                try
                {
                    // Any exception here, such as the list being modified while the foreach is
                    // running, restarts the whole scan. After more than 50 failures, that is 51
                    // attempts, the method gives up and returns false.
                    foreach (VirtualFile f in mFileList)
                    {
                        if (f.PublicName?.ToLower() == FileName?.ToLower())
                        {
                            vfile = f;
                            return true;
                        }
                    }

                    return false;
                }
                catch (Exception e)
                {
                    safety++;
                    if (safety > 50)
                    {
                        return false;
                    }
                    continue;
                }
            }




        }
        /// <summary>
        /// A negative Index is not checked and throws ArgumentOutOfRangeException. Past the end,
        /// vfile is left unchanged and the method returns false.
        /// </summary>
        public bool GetFile(int Index, ref VirtualFile vfile)
        {
            bool rc = false;

            if (Index < mFileList.Count)
            {
                vfile = mFileList[Index];
                rc = true;
            }

            return rc;

        }
        /// <summary>
        /// Contains uses VirtualFile.Equals, which is not overridden here, so this check only
        /// rejects the same instance, not a second record with the same name. Adding or removing a
        /// child rewinds the cursor, so an enumeration in progress starts over from the first file.
        /// </summary>
        public void AddFile(VirtualFile vfile)
        {
            if (mFileList.Contains(vfile) == false)
            {
                mFileList.Add(vfile);
                ResetEnumeration();
            }
        }
        public void Remove(VirtualFile vfile)
        {
            if (mFileList.Contains(vfile))
            {
                mFileList.Remove(vfile);
                ResetEnumeration();
            }
        }
        public void ResetEnumeration()
        {
            mIndex = 0;
        }
        public bool IsEmpty()
        {
            return (mFileList.Count == 0);
        }
    }

    public class RfVirtualFileJsonData
    {
        public string Id;
        public int UpdateShareTick;
        public int CreateShareTick;
        public bool Deleted;
        public FileLock FileLock { get; set; }
        public List<string> SubShareIds;
        public string VersionId;
        public string Name;
        public bool IsDirectory;
        public long FileSize;
        public string ParentId;
        public string EditedByUserId;
        public long CreationTimeUtc;
        public int ShareTick;
        public int FileTick;
        public long LastAccessTimeUtc;
        public long LastWriteTimeUtc;
        public string ShareId;
        public long DeleteTimeUtc;
    }

    /// <summary>
    /// Server-side view of a file or folder. It is built from the JSON record and cloned when an
    /// independent copy is needed.
    /// </summary>
    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("{PublicName} [{InternalName}]")]
    public class RfVirtualFile : ICloneable
    {
        public string ShareId;
        /// <summary>
        /// This is to know when the client is currently uploading.  When upload is finished this value will be set empty/null
        /// In Eltelio V2 API this will tell the URL to the upload destination
        /// The Upload Url is the full path that comes down from the the redfile subsystem. It is unique for every upload operation
        /// </summary>

        public string UploadUrl;
        /// <summary>
        /// This is just the file name itself, that we get from the Upload url.  We do no want to create files in our temporary cache that might conflict, or cause issues when we upload files.
        /// Take the following example, we want to upload "Letter To Wife.txt"... if we stored this as the name in our file system cache, then our MIME type would be wrong, The file BackUp folder could conflict or if
        /// someone right click a file and does an "Edit..." , then we have an issue.  Zonefile does not allow the user (nor us) to rename the temporary cache, so imagine if the user did "Rename" the file ... who knows
        /// what would happen on the server and the tool as it re-syncs (we give it a new upload url and upload name so when we had to "Reset" the system, then we re-sync those files, with the new name - and old content, and we get stomp.
        /// We have avoided all of that... if the user renames, just re-uploads a new version... even if the user downloads and edits the file, the upload does not have the URL address in a relevant way, but only has the "API" address
        /// </summary>
        public string UploadName;
        /// <summary>
        /// This is a completely non-reference full name of the local file... this is used when you "Reset" your local cache. When a user (for instance) Edits the file, and Opens it with a program such as notepad.exe, we can no longer guarantee that
        /// the FullName for the file is correct.  So we cannot archive in this case.  What we do in this case is create a new Archive directory in the FullName/_archive folder where we then store the archive with the "Last known Name"
        /// we give the file a non-valid destination publicly on the server so that upon reset, the user can discard these files during the reset operation if desired
        /// </summary>
        public string InternalName;
        public string ArchivedFullName;
        /// <summary>
        /// This is a copy of the tick that the server responds to any creation or modification of files.  Each file modification as well as additions request a tick counter
        /// from the server.  The Server simply hands out "Update" tickets on a per share basis.  The client this keeps a copy of that ticket for any modifications to files
        /// In eltelio Version 2.0 the "Tick" value represents the "Share" Tick as well as the File Tick.   We do not need to maintain newer ticks but share we cannot
        /// Guarantee that a share even under heavy load will update the share equal to or older that any file... so we keep a share Tick that is updated when any deeper
        /// Tick of child artitfacts is seen.
        /// each client "Share" will maintain a total number of "Tick" that is equal to the highest (file or directory) tick that they have seen
        /// </summary>

        public int Tick;
        public int ShareTick;
        public int UpdateTick;
        public int CreateTick;
        /// <summary>
        /// This is the virtual parent ID  This is because each directory/file is individually uploaded through the RedFile TS.  We cannot rely on address references
        /// we must do a hard link, this means that the user can now go all they want, clock "Isolate" on a directory structure, and the virtual lineage will always be intact.
        /// </summary>

        public string ParrentId;

        public long EndOfFile;
        public long AllocationSize;
        public string PublicName;
        public DateTime CreationTime;
        public DateTime LastAccessTime;
        public DateTime LastWriteTime;
        public FileAttributes Attributes;
        public bool Local;
        public string User;
        public bool Deleted;
        public bool IsFile;
        public bool HasHistory;
        public String FilehHash;

        public long RetensionTimestamp
        {
            get; set;
        }
        public bool InRetension
        {
            get; set;
        }

        public FileLock FileLock { get; set; }

        public string FolderPath
        {
            get; set;
        }

        public RfVirtualFile()
        {
        }

        /// <summary>
        /// VersionId becomes UploadName, and Id becomes InternalName. The *Utc longs are read as
        /// DateTime ticks (100 ns units since year 1), not Unix time. For example, 0 gives
        /// 0001-01-01 UTC. A value outside the DateTime range throws ArgumentOutOfRangeException.
        /// For files, Attributes keeps its default of 0. SubShareIds and DeleteTimeUtc are not
        /// copied.
        /// </summary>
        public RfVirtualFile(RfVirtualFileJsonData data)
        {
            InternalName = data.Id;
            UpdateTick = data.UpdateShareTick;
            CreateTick = data.CreateShareTick;
            Deleted = data.Deleted;
            FileLock = data.FileLock;
            UploadName = data.VersionId;
            PublicName = data.Name;
            if (data.IsDirectory)
            {
                IsFile = false;
                Attributes = FileAttributes.Directory;
            }
            else
            {
                IsFile = true;
            }
            EndOfFile = data.FileSize;
            ParrentId = data.ParentId;
            User = data.EditedByUserId;
            CreationTime = new DateTime(data.CreationTimeUtc, DateTimeKind.Utc);
            ShareTick = data.ShareTick;
            Tick = data.FileTick;
            LastAccessTime = new DateTime(data.LastAccessTimeUtc, DateTimeKind.Utc);
            LastWriteTime = new DateTime(data.LastWriteTimeUtc, DateTimeKind.Utc);
            ShareId = data.ShareId;
        }

        /// <summary>
        /// The copy is shallow except for FileLock, which is cloned so the copy's lock state can
        /// change without affecting the original.
        /// </summary>
        public object Clone()
        {
            return new RfVirtualFile
            {
                ShareId = ShareId,
                UploadUrl = UploadUrl,
                UploadName = UploadName,
                InternalName = InternalName,
                ArchivedFullName = ArchivedFullName,
                Tick = Tick,
                ShareTick = ShareTick,
                UpdateTick = UpdateTick,
                CreateTick = CreateTick,
                ParrentId = ParrentId,
                EndOfFile = EndOfFile,
                AllocationSize = AllocationSize,
                PublicName = PublicName,
                CreationTime = CreationTime,
                LastAccessTime = LastAccessTime,
                LastWriteTime = LastWriteTime,
                Attributes = Attributes,
                Local = Local,
                User = User,
                Deleted = Deleted,
                IsFile = IsFile,
                HasHistory = HasHistory,
                FilehHash = FilehHash,
                RetensionTimestamp = RetensionTimestamp,
                InRetension = InRetension,
                FileLock = FileLock == null ? null : (FileLock)FileLock.Clone(),
                FolderPath = FolderPath,
            };
        }

    }

    public class FileLock : ICloneable
    {
        public bool IsLocked;
        public string LockTime;
        public string LockedBy;
        public string DeviceId;

        public object Clone()
        {
            return new FileLock
            {
                IsLocked = IsLocked,
                LockTime = LockTime,
                LockedBy = LockedBy,
                DeviceId = DeviceId,
            };
        }
    }

    /// <summary>
    /// Local node in the virtual file tree. Parent and ManagedShare are excluded from both binary
    /// and JSON serialization, so after a round trip they are null. Links must then be rebuilt, for
    /// example through AddFile or by ParrentId.
    /// </summary>
    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("{PublicName} [{InternalName}]")]
    public class VirtualFile
    {
        public string InternalName;

        /// <summary>
        /// This is the filename of the file, along with the path to where we store all the files.
        /// See file.cs  PCatalog.Instance.CachePath
        /// </summary>
        public string DiskName;
        /// <summary>
        /// This is a unique name of the file while being upload... Zonefile renames the file on close
        /// still concerned about the issue where a user closes the file, then does something like edit it
        /// so we need a ID for it while we are  uploading it.
        /// </summary>
        public string LocalTemporaryID;
        public RfVirtualFile LockFile;

        public string Mime;
        public long EndOfFile;
        public long AllocationSize;
        public long LocalPos;
        public String PublicName;
        public DateTime CreationTime;
        public DateTime LastAccessTime;
        public DateTime LastWriteTime;
        public FileAttributes Attributes;
        public DirectoryEnumerationContext Context;



        [NonSerialized, JsonIgnore] public VirtualFile Parent;
        public string ParrentId;
        public string ShareId;
        /// <summary>
        /// This is to know when the client is currently uploading.  When upload is finished this value will be set empty/null
        /// In Eltelio V2 API this will tell the URL to the upload destination
        /// The Upload Url is the full path that comes down from the the redfile subsystem. It is unique for every upload operation
        /// </summary>
        public string UploadUrl;
        /// <summary>
        /// This is just the file name itself, that we get from the Upload url.  We do no want to create files in our temporary cache that might conflict, or cause issues when we upload files.
        /// Take the following example, we want to upload "Letter To Wife.txt"... if we stored this as the name in our file system cache, then our MIME type would be wrong, The file BackUp folder could conflict or if
        /// someone right click a file and does an "Edit..." , then we have an issue.  Zonefile does not allow the user (nor us) to rename the temporary cache, so imagine if the user did "Rename" the file ... who knows
        /// what would happen on the server and the tool as it re-syncs (we give it a new upload url and upload name so when we had to "Reset" the system, then we re-sync those files, with the new name - and old content, and we get stomp.
        /// We have avoided all of that... if the user renames, just re-uploads a new version... even if the user downloads and edits the file, the upload does not have the URL address in a relevant way, but only has the "API" address
        /// </summary>
        public string UploadName;
        /// <summary>
        /// This is a completely non-reference full name of the local file... this is used when you "Reset" your local cache. When a user (for instance) Edits the file, and Opens it with a program such as notepad.exe, we can no longer guarantee that
        /// the FullName for the file is correct.  So we cannot archive in this case.  What we do in this case is create a new Archive directory in the FullName/_archive folder where we then store the archive with the "Last known Name"
        /// we give the file a non-valid destination publicly on the server so that upon reset, the user can discard these files during the reset operation if desired
        /// </summary>
        public string ArchivedFullName;


        /// <summary>
        /// This is a copy of the tick that the server responds to any creation or modification of files.  Each file modification as well as additions request a tick counter
        /// from the server.  The Server simply hands out "Update" tickets on a per share basis.  The client this keeps a copy of that ticket for any modifications to files
        /// </summary>

        public int Tick;
        public int NoOfChildren;
        public bool Local;
        public DateTime LocalDate;
        public string User;
        [NonSerialized, JsonIgnore] public ManagedShare ManagedShare;
        public String OfficeFix;
        public bool Deleted;
        public bool ItMine;
        public SyncType Sync;
        public bool ChangeTrigger;
        public string hash;
        public bool CancelDownload;
        public DateTime CancelDownloadTime;
        public bool Logged;
        /// <summary>
        /// OptionalField lets binary data written before these fields existed still deserialize.
        /// Missing fields take their default values.
        /// </summary>
        [OptionalField] public FileLock FileLock;
        [OptionalField] public bool IsFileLocked;
        [OptionalField] public bool FileLockedMessShowed;
        [OptionalField] public DateTime LockedMessShowedTime;
        public bool IsEditing;


        public string FolderPath
        {
            get; set;
        }

        public bool Uploading
        {
            get; set;
        }
        [System.Xml.Serialization.XmlIgnore]
        public List<string> TransmitIdList;
        public long LastUploadPosition;


        /// <summary>
        /// TransmitIdList is always created here. Context is only created by the name constructor,
        /// so a VirtualFile made with this constructor has a null Context.
        /// </summary>
        public VirtualFile()
        {

            TransmitIdList = new List<string>();

        }
        public VirtualFile(string name) : this()
        {
            this.PublicName = name;
            try
            {
                Context = new DirectoryEnumerationContext();
                InternalName = "None";
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// When Context is null, the NullReferenceException is swallowed. The child is then not
        /// listed, but it still gets its Parent, ParrentId and share links below. ShareId and
        /// ManagedShare are only copied when the parent has them, so a null on the parent never
        /// clears the child's value.
        /// </summary>
        public void AddFile(VirtualFile vfile)
        {
            try
            {
                Context.AddFile(vfile);
            }
            catch (Exception e)
            {

            }
            vfile.Parent = this;
            vfile.ParrentId = this.InternalName;
            if (this.ShareId != null)
            {
                vfile.ShareId = this.ShareId;
            }
            if (this.ManagedShare != null)
            {
                vfile.ManagedShare = this.ManagedShare;
            }
        }

        void Initializer(string name)
        {
            this.PublicName = name;
        }



        /// <summary>
        /// Builds the path recursively from the root down, through Path.Combine. A root returns
        /// only its own PublicName. A cycle in the Parent chain would recurse until the stack
        /// overflows.
        /// </summary>
        public string GetFullPath()
        {
            if (this.Parent == null)
            {
                return this.PublicName;
            }
            return Path.Combine(Parent.GetFullPath(), this.PublicName);
        }
    }

}
