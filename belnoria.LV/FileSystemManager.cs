/*
 * Checks whether the current Windows user may write to a directory, and deletes directory trees
 * after clearing read-only attributes. GetCurrentAccessRule picks one access rule for the user's
 * SID or groups, and IsGotWriteAccessPermission judges access from that single rule.
 * DeleteDirectory clears attributes through RemoveReadonlyAttribute before the recursive delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;

namespace belnoria.LV
{
    public static class FileSystemManager
    {
        public static bool IsGotWriteAccessPermission(string path)
        {
            FileSystemAccessRule rule = GetCurrentAccessRule(path);
            // True only when the chosen rule is an Allow rule carrying every Write bit; a
            // directory with no rule for the user reports false.
            return ((null != rule) && (rule.AccessControlType == AccessControlType.Allow) && ((rule.FileSystemRights &
                FileSystemRights.Write) == FileSystemRights.Write));
        }

        public static FileSystemAccessRule GetCurrentAccessRule(string path)
        {
            // get security setting for folder
            DirectorySecurity ds = Directory.GetAccessControl(path);
            // get DACL
            IEnumerable<FileSystemAccessRule> fsar = ds.GetAccessRules(true,
                true, typeof(SecurityIdentifier)).OfType<FileSystemAccessRule>();
            //指定したグループとプロセスの所有者または所持者が指定した SecurityIdentifier と等しかったら、セキュリティトークンのオブジェクトが属しているグループの列挙ビューを返します
            WindowsIdentity current = WindowsIdentity.GetCurrent();
            // The user's own SID comes first, followed by every group SID from the token.
            IEnumerable<IdentityReference> sids = (new SecurityIdentifier[] { current.User }).Concat(current.Groups);
            // 書き込みを拒否する規則があればそれ、なければ書き込みを許す規則（拒否が許可に優先する）
            IEnumerable<FileSystemAccessRule> mine = fsar.Where(rule => sids.Contains(rule.IdentityReference));
            // Returns null when no rule names the user or one of the groups. Only the first
            // matching rule of each kind is considered, so rights spread across several allow
            // rules are not combined.
            return mine.FirstOrDefault(rule => (rule.AccessControlType == AccessControlType.Deny) && ((rule.FileSystemRights & FileSystemRights.Write) != 0))
                ?? mine.FirstOrDefault(rule => (rule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                ?? mine.FirstOrDefault();
        }

        public static void DeleteDirectory(string dir)
        {
            // Read-only attributes are cleared first so the recursive delete is not stopped by a
            // read-only file or folder.
            RemoveReadonlyAttribute(dir);
            var target_dir = new DirectoryInfo(dir);
            //ディレクトリ以下のファイル、ディレクトリも削除
            target_dir.Delete(true);
        }
        //リードオンリーヘの変更
        public static void RemoveReadonlyAttribute(string dir)
        {
            // A null or empty dir skips the separator step and goes to DirectoryInfo unchanged,
            // which throws.
            if (!string.IsNullOrEmpty(dir))
            {
                //dirの末尾に"\"がなかったら
                if (!dir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    dir += System.IO.Path.DirectorySeparatorChar;
                }
            } 

            var target_dir = new DirectoryInfo(dir);
            //ディレクトリに読み取り専用属性がついていれば、
            //読み取り専用属性を削除する
            if ((target_dir.Attributes & FileAttributes.ReadOnly)
                           == FileAttributes.ReadOnly)
            {
                // Setting Normal replaces all attributes, so hidden or system flags are cleared
                // along with read-only; this applies to the files below too.
                target_dir.Attributes = FileAttributes.Normal;
            }

            //ディレクトリ内のすべてのファイルに対して、
            //読み取り専用属性がついていれば、削除する
            foreach (var fileinfo in target_dir.GetFiles())
            {
                if ((fileinfo.Attributes & FileAttributes.ReadOnly)
                               == FileAttributes.ReadOnly)
                {
                    fileinfo.Attributes = FileAttributes.Normal;
                }
            }

            //ディレクトリ内のすべてのディレクトリに対して、再帰的に呼び出す
            foreach (var child_dir in target_dir.GetDirectories())
            {
                // Every branch recurses into the child; the branches differ only in making sure
                // the path ends with a separator first, so files deeper down are reached through
                // this recursion.
                if (!string.IsNullOrEmpty(child_dir.FullName))
                {
                    //dirの末尾に"\"がなかったら
                    if (!child_dir.FullName.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    {
                        RemoveReadonlyAttribute(child_dir.FullName + System.IO.Path.DirectorySeparatorChar);
                    }
                    else
                    {
                        RemoveReadonlyAttribute(child_dir.FullName);
                    }
                }
                else
                {
                    RemoveReadonlyAttribute(child_dir.FullName);
                }
            }
        }
    }
}
