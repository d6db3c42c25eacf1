/*
 * Tests for the virtual file tree. Adding a child passes the parent's links down to it. Each
 * folder's Context enumerates its children, can be reset and finds a child by name regardless of
 * case. Other tests check that a server JSON record becomes an RfVirtualFile whose clone has its
 * own lock, and that user and group ACLs convert to share ACLs.
 */
using System.IO;
using Common;
using Xunit;

namespace IxreVex.Tests
{
    public class VirtualFileTests
    {
        [Fact]
        public void AnAddedFileTakesItsParentsLinks()
        {
            var share = new ManagedShare { ShareId = "share-1" };
            var root = new VirtualFile("Root") { InternalName = "root-id", ShareId = "share-1", ManagedShare = share };
            var folder = new VirtualFile("Docs");
            var file = new VirtualFile("a.txt") { ShareId = "kept" };

            // The child takes the parent as Parent, the parent's InternalName as ParrentId, and
            // the parent's ShareId.
            root.AddFile(folder);
            Assert.Same(root, folder.Parent);
            Assert.Equal("root-id", folder.ParrentId);
            Assert.Equal("share-1", folder.ShareId);

            // A parent without a share id leaves the child's own.
            folder.ShareId = null;
            folder.AddFile(file);
            // The ManagedShare passes from root through folder down to the file.
            Assert.Same(share, file.ManagedShare);
            Assert.Equal("kept", file.ShareId);
            // The full path joins names from the root down to the file.
            Assert.Equal(Path.Combine("Root", "Docs", "a.txt"), file.GetFullPath());
        }

        [Fact]
        public void TheContextEnumeratesResetsAndFindsByNameInAnyCase()
        {
            var root = new VirtualFile("Root");
            var first = new VirtualFile("Report.DOCX");
            var second = new VirtualFile("notes.txt");
            root.AddFile(first);
            root.AddFile(second);
            // Adding the same file again does not give a second entry; enumeration below yields
            // only two.
            root.AddFile(first);

            VirtualFile current = null;
            Assert.True(root.Context.GetNextFile(ref current));
            Assert.Same(first, current);
            Assert.True(root.Context.GetNextFile(ref current));
            Assert.Same(second, current);
            // When enumeration is finished it returns false and sets current to null.
            Assert.False(root.Context.GetNextFile(ref current));
            Assert.Null(current);

            // After a reset, enumeration starts again from the first child.
            root.Context.ResetEnumeration();
            Assert.True(root.Context.GetNextFile(ref current));
            Assert.Same(first, current);

            VirtualFile found = null;
            // A lowercase name finds "Report.DOCX".
            Assert.True(root.Context.GetFile("report.docx", ref found));
            Assert.Same(first, found);
            Assert.False(root.Context.GetFile("missing.txt", ref found));
        }

        [Fact]
        public void AServerRecordBecomesAFileWhoseCloneHasItsOwnLock()
        {
            var data = new RfVirtualFileJsonData
            {
                Id = "file-id",
                VersionId = "version-id",
                Name = "Plans",
                IsDirectory = true,
                ParentId = "parent-id",
                ShareId = "share-1",
                FileTick = 7,
                LastWriteTimeUtc = 636000000000000000,
                FileLock = new FileLock { IsLocked = true, LockedBy = "ann" }
            };

            var original = new RfVirtualFile(data);
            var clone = (RfVirtualFile)original.Clone();
            // Only the clone's lock is changed. The original still reports locked below, so the
            // two do not share a FileLock.
            clone.FileLock.IsLocked = false;

            Assert.Equal("file-id", original.InternalName);
            Assert.Equal("version-id", original.UploadName);
            // IsDirectory gives IsFile false and the Directory attribute.
            Assert.False(original.IsFile);
            Assert.Equal(FileAttributes.Directory, original.Attributes);
            Assert.Equal(7, original.Tick);
            // The UTC tick count is carried over unchanged into LastWriteTime.
            Assert.Equal(636000000000000000, original.LastWriteTime.Ticks);
            Assert.Equal("Plans", clone.PublicName);
            Assert.Equal("ann", clone.FileLock.LockedBy);
            Assert.True(original.FileLock.IsLocked);
        }

        [Fact]
        public void UserAndGroupAclsBecomeShareAcls()
        {
            // A user ACL takes its token from UserId and keeps ByUserId and AclType.
            var userAcl = ShareACL.ToShareAcl(new UserAcl { UserId = "ann", ShareId = "share-1", ByUserId = "bo", AclType = ACLType.Owner });
            // A group ACL takes its token from GroupId and reports "Admin" as ByUserId although
            // none was given.
            var groupAcl = ShareACL.ToShareAcl(new GroupAcl { GroupId = "staff", ShareId = "share-1" });

            Assert.Equal("ann", userAcl.AclToken);
            Assert.Equal("bo", userAcl.ByUserId);
            Assert.Equal(ACLType.Owner, userAcl.AclType);
            Assert.Equal("staff", groupAcl.AclToken);
            Assert.Equal("Admin", groupAcl.ByUserId);
            Assert.Equal("share-1", groupAcl.ShareId);
            // A null input gives a null result.
            Assert.Null(ShareACL.ToShareAcl((UserAcl)null));
        }
    }
}
