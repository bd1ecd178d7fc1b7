/*
 * Gzip-compresses a file into a sibling file named with ".gz" appended and returns that path. The
 * source file is left in place.
 */
using System.IO;
using System.IO.Compression;

namespace IModule {
    public static class Compressor {
        public static string Compress(string compFile) {
            // 圧縮ファイル名取得
            string resName = compFile + ".gz";

            // ファイルストリームを作成
            using (FileStream fs = new FileStream(resName, FileMode.Create)) {
                using (GZipStream hs = new GZipStream(fs, CompressionMode.Compress)) {
                    using (FileStream orginFs = new FileStream(compFile, FileMode.Open, FileAccess.Read)) {
                        byte[] buf = new byte[1048576]; // 1MBのバッファ
                        while (true) {
                            int readCnt = orginFs.Read(buf, 0, buf.Length);
                            if (readCnt == 0) { break; }
                            hs.Write(buf, 0, readCnt);
                        }
                        // The file is read in 1 MB chunks until Read returns 0, so memory use does
                        // not grow with file size.
                        orginFs.Close();

                        // 圧縮ファイルをクローズ
                        hs.Close();
                    }
                }
            }
            return resName;
        }
    }
}
