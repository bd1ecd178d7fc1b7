/*
 * Describes one file by path, timestamps and size, with a comparer that treats two entries as the
 * same file when their paths match.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IModule {
    public class FileInfo {
        public string path;
        public DateTime modified;
        public DateTime created;
        public DateTime access;
        public long filesize;

        public FileInfo() {
            // DateTime.MinValue marks a timestamp that has not been filled in yet.
            modified = System.DateTime.MinValue;
            created = System.DateTime.MinValue;
            access = System.DateTime.MinValue;
        }

        public override string ToString() {
            return path;
        }
    }

    public class FileInfoNameEqualityComparer : IEqualityComparer<FileInfo> {
        /// <summary>
        /// String == is ordinal and case-sensitive, so "C:\a" and "c:\A" count as different
        /// entries.
        /// </summary>
        public bool Equals(FileInfo x, FileInfo y) {
            //pathが同じならEqualとする
            if (x.path == y.path)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The hash uses the same path as Equals, so equal entries land in the same bucket. A null
        /// path throws here.
        /// </summary>
        public int GetHashCode(FileInfo obj) {
            //pathのハッシュコードを返す
            return obj.path.GetHashCode();
        }
    }
}
