/*
 * Checks for and applies file updates by comparing an XML file list on a server with the last
 * installed list, saved as HUpdate.LocalList.xml in the local folder. UpdateFileListReader parses
 * either list into path-keyed FileItem entries and decides whether they differ. CheckUpdate
 * downloads the remote list and returns its bytes in UpdateInformation. Those bytes go to
 * DoUpdate, which fetches changed files into a URL-hashed cache, verifies their SHA-1 and calls
 * DoUpdateFile to back up, replace or delete the installed files, restoring the backups on
 * failure. Volatile flags let another thread cancel a run.
 */
namespace net.draleto.HUpdate
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Security.Cryptography;
    using System.Net;
    using System.IO;
    using System.ComponentModel;
    using System.Xml;

    /// <summary>
    /// Result of CheckUpdate; only the checker sets its values, and HiddenMessage and RawData stay
    /// null unless an update is found.
    /// </summary>
    public class UpdateInformation
    {
        public CheckUpdateStatus Status{
            get;
            internal set;
        }

        public string NewestVersion
        {
            get;
            internal set;
        }

        public string Description
        {
            get;
            internal set;
        }

        public string HiddenMessage
        {
            get;
            internal set;
        }

        /// <summary>
        /// Exact bytes of the downloaded remote list, to be passed unchanged to DoUpdate as
        /// updateData, which parses them again and on success saves them as the new local list.
        /// </summary>
        public byte[] RawData
        {
            get;
            internal set;
        }

        /// <summary>
        /// Defaults describe "no update", so a check that downloads an empty response returns this
        /// state untouched.
        /// </summary>
        internal UpdateInformation()
        {
            Status = CheckUpdateStatus.NoUpdate;
            NewestVersion = "";
            Description = "";
        }
    }

    /// <summary>
    /// Parsed form of an update list; instances come only from LoadData or LoadFile because the
    /// constructor is private, and every FileItem appears both in FileItems (document order) and in
    /// FileMap (keyed by RelativePath).
    /// </summary>
    public class UpdateFileListReader
    {
        public string AppName
        {
            get;
            private set;
        }

        public string Version
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }

        public string HiddenMessage
        {
            get;
            private set;
        }

        public FileItem[] FileItems
        {
            get;
            private set;
        } 

        public Dictionary<string, FileItem> FileMap
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns null instead of throwing in all of these cases: null or empty input, malformed
        /// XML, a missing UpdateInfo, Version, Description, HiddenMessage or ItemList element, a
        /// missing AppName, hash, url or path attribute, or two items with the same path.
        /// </summary>
        public static UpdateFileListReader LoadData(byte[] data)
        {
            if (data == null || data.Length < 1)
            {
                return null;
            }
            
            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external DTDs or entities referenced by the document are
                    // not fetched.
                    doc.XmlResolver = null;
                    doc.Load(ms);
                    UpdateFileListReader self = new UpdateFileListReader();
                    self.AppName = doc.GetElementsByTagName("UpdateInfo").Item(0).Attributes["AppName"].Value;
                    self.Version = doc.GetElementsByTagName("Version").Item(0).InnerText;
                    self.Description = doc.GetElementsByTagName("Description").Item(0).InnerText;
                    self.HiddenMessage = doc.GetElementsByTagName("HiddenMessage").Item(0).InnerText;
                    // Only the first ItemList is read and each of its child nodes is taken as an
                    // item, so any child without the required attributes (an XML comment has no
                    // attributes at all) makes the whole load fail.
                    XmlNode itemList = doc.GetElementsByTagName("ItemList").Item(0);
                    XmlNodeList itemNodeList = itemList.ChildNodes;
                    List<FileItem> fileItems = new List<FileItem>();
                    foreach (XmlNode itemNode in itemNodeList)
                    {
                        FileItem fileItem = new FileItem();
                        fileItem.Hash = itemNode.Attributes["hash"].Value;
                        fileItem.Link = itemNode.Attributes["url"].Value;
                        fileItem.RelativePath = itemNode.Attributes["path"].Value;
                        // inherited is optional; when it is absent, InheritedFrom stays null.
                        if (itemNode.Attributes["inherited"] != null)
                        {
                            fileItem.InheritedFrom = itemNode.Attributes["inherited"].Value;
                        }
                        else
                        {
                            fileItem.InheritedFrom = null;
                        }

                        fileItems.Add(fileItem);
                    }

                    self.FileItems = fileItems.ToArray();
                    // Dictionary.Add throws on a repeated path and the catch turns that into a
                    // null result, so paths must be unique under case-sensitive comparison.
                    self.FileMap = new Dictionary<string, FileItem>(self.FileItems.Length + 1);
                    foreach (FileItem i in self.FileItems)
                    {
                        self.FileMap.Add(i.RelativePath, i);
                    }

                    return self;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same parsing as LoadData but reads from disk; a missing file returns null before any
        /// parsing, and so does any failure while reading.
        /// </summary>
        public static UpdateFileListReader LoadFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(filePath);
                UpdateFileListReader self = new UpdateFileListReader();
                self.AppName = doc.GetElementsByTagName("UpdateInfo").Item(0).Attributes["AppName"].Value;
                self.Version = doc.GetElementsByTagName("Version").Item(0).InnerText;
                self.Description = doc.GetElementsByTagName("Description").Item(0).InnerText;
                self.HiddenMessage = doc.GetElementsByTagName("HiddenMessage").Item(0).InnerText;
                XmlNode itemList = doc.GetElementsByTagName("ItemList").Item(0);
                XmlNodeList itemNodeList = itemList.ChildNodes;
                List<FileItem> fileItems = new List<FileItem>();
                foreach (XmlNode itemNode in itemNodeList)
                {
                    FileItem fileItem = new FileItem();
                    fileItem.Hash = itemNode.Attributes["hash"].Value;
                    fileItem.Link = itemNode.Attributes["url"].Value;
                    fileItem.RelativePath = itemNode.Attributes["path"].Value;
                    if (itemNode.Attributes["inherited"] != null)
                    {
                        fileItem.InheritedFrom = itemNode.Attributes["inherited"].Value;
                    }
                    else
                    {
                        fileItem.InheritedFrom = null;
                    }

                    fileItems.Add(fileItem);
                }

                self.FileItems = fileItems.ToArray();
                self.FileMap = new Dictionary<string, FileItem>(self.FileItems.Length + 1);
                foreach (FileItem i in self.FileItems)
                {
                    self.FileMap.Add(i.RelativePath, i);
                }

                return self;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// No remote list means there is nothing to apply. A missing local list (first install or
        /// an unreadable file) counts as an update whenever a remote list exists.
        /// </summary>
        public static bool IsUpdated(UpdateFileListReader local, UpdateFileListReader remote)
        {
            if (remote == null)
            {
                return false;
            }

            if (local == null)
            {
                return true;
            }

            return local.IsUpdated(remote);
        }


        /// <summary>
        /// Looks only at remote items: an entry is a change when its path is missing locally or its
        /// hash differs. Paths that exist only locally never trigger an update.
        /// </summary>
        public bool IsUpdated(UpdateFileListReader remote)
        {
            if (remote == null)
            {
                return false;
            }

            foreach (FileItem remoteItem in remote.FileItems)
            {
                // 无hash意味着需要删除（本地列表中已没有此文件时无需更新）
                if (string.IsNullOrEmpty(remoteItem.Hash))
                {
                    FileItem deletedItem = null;
                    // Example: remote a.js with no hash and local a.js with a hash returns true;
                    // if local a.js is absent or also has no hash, the entry is ignored.
                    if (FileMap.TryGetValue(remoteItem.RelativePath, out deletedItem) && !string.IsNullOrEmpty(deletedItem.Hash))
                    {
                        return true;
                    }
                    continue;
                }

                FileItem localItem = null;
                FileMap.TryGetValue(remoteItem.RelativePath, out localItem);
                // Hashes are compared as exact strings, so the same digest written in a different
                // letter case still counts as a change.
                if (localItem == null || localItem.Hash != remoteItem.Hash)
                {
                    return true;
                }
            }

            return false;
        }


        private UpdateFileListReader()
        {

        }
    }

    /// <summary>
    /// One list entry. RelativePath is the install location under the local folder and the FileMap
    /// key, Link is appended to the server URL to download the file, and Hash is the expected SHA-1
    /// in uppercase hex without separators; an empty Hash marks a file to delete.
    /// </summary>
    public class FileItem
    {
        public string RelativePath
        {
            get;
            set;
        }

        public string Hash
        {
            get;
            set;
        }

        public string Link
        {
            get;
            set;
        }

        public string InheritedFrom
        {
            get;
            internal set;
        }
    }

    /// <summary>
    /// Download-side copy of an entry that also records where its content sits in the cache;
    /// TempFilePath stays null until DoUpdate or DoUpdateFile sets it.
    /// </summary>
    internal class DownloadedFileItem : FileItem
    {
        public string TempFilePath
        {
            get;
            set;
        }

        public string RemoteFileUrl(string url)
        {
            return UpdateChecker.FixUrl(url) + "/" + Link;
        }

        public DownloadedFileItem()
        {

        }

        /// <summary>
        /// Copies hash, link and path only; InheritedFrom is left null.
        /// </summary>
        public DownloadedFileItem(FileItem ori)
        {
            this.Hash = ori.Hash;
            this.Link = ori.Link;
            this.RelativePath = ori.RelativePath;
            this.TempFilePath = null;
        }
    }

    /// <summary>
    /// Cancel flags are per instance, so CancelUpdate and CancelPreDownload affect only a DoUpdate
    /// running on the same object.
    /// </summary>
    public class UpdateChecker
    {
        /// <summary>
        /// Text appended to every style.css file as DoUpdateFile installs it; one value shared by
        /// all instances.
        /// </summary>
        public static String androidStatusBarHeight
        {
            get;set;
        }
        /// <summary>
        /// Reads the local list first and reports LocalListError without any network access if it
        /// is missing or unreadable. Otherwise it downloads the remote list synchronously from
        /// server/remoteFileListPath.
        /// </summary>
        public UpdateInformation CheckUpdate(string server, string remoteFileListPath, string localFolder)
        {
            if (remoteFileListPath == null)
            {
                remoteFileListPath = "remote.xml";
            }
            UpdateInformation result = new UpdateInformation();
            UpdateFileListReader localList = UpdateFileListReader.LoadFile(Path.Combine(localFolder, "HUpdate.LocalList.xml"));
            if (localList == null)
            {
                result.Status = CheckUpdateStatus.LocalListError;
                return result;
            }

            string url = String.Format("{0}/{1}", FixUrl(server), remoteFileListPath);
            
            using (WebClient wc = new WebClient())
            {
                byte[] data = null;
                try
                {
                    data = wc.DownloadData(url);
                    // An empty response is not treated as an error: the result keeps its NoUpdate
                    // default.
                    if (data != null && data.Length > 0)
                    {
                        UpdateFileListReader remoteList = UpdateFileListReader.LoadData(data);
                        if (remoteList != null)
                        {
                            // When the lists match, Status stays NoUpdate and the version and
                            // description stay empty.
                            if (localList.IsUpdated(remoteList))
                            {
                                result.Status = CheckUpdateStatus.HasUpdate;
                                result.NewestVersion = remoteList.Version;
                                result.Description = remoteList.Description;
                                result.HiddenMessage = remoteList.HiddenMessage;
                                result.RawData = data;
                            }
                        }
                        else
                        {
                            result.Status = CheckUpdateStatus.Error;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures reuse the text fields: NewestVersion carries the exception's type
                    // name and Description its message.
                    result.Status = CheckUpdateStatus.Error;
                    result.NewestVersion = e.GetType().FullName;
                    result.Description = e.Message;
                }

            }

            return result;
        }

        /// <summary>
        /// Volatile because they are set from another thread while DoUpdate runs. cancelUpdate is
        /// only read in DoUpdateFile; cancelPreDownload only during the download phase.
        /// </summary>
        private volatile bool cancelUpdate = false;
        private volatile bool cancelPreDownload = false;

        /// <summary>
        /// Stops either phase, since the download loop and the install step each check one of the
        /// two flags.
        /// </summary>
        public void CancelUpdate()
        {
            cancelUpdate = true;
            cancelPreDownload = true;
        }
        /// <summary>
        /// Stops only the download phase; DoUpdateFile does not look at this flag.
        /// </summary>
        public void CancelPreDownload()
        {
            cancelPreDownload = true;
        }

        public delegate void UpdateDetailInfoDelegate(String info);
        public delegate void UpdateDownloadProgressDelegate(int virtualPercentage);
        /// <summary>
        /// Returns true only when DoUpdateFile installed the files. No difference, bad input,
        /// cancellation, or any download or verification failure returns false, with the reason
        /// reported through deleDetail.
        /// </summary>
        public bool DoUpdate(string server, byte[] updateData, string localFolder, string downloadBasePath, UpdateDetailInfoDelegate deleDetail, UpdateDownloadProgressDelegate deleProgress)
        {
            bool errorInUpdate;
            // Both flags are cleared on entry, so a cancel requested before DoUpdate starts has no
            // effect.
            cancelUpdate = false;
            cancelPreDownload = false;

            if (string.IsNullOrEmpty(localFolder))
            {
                return false;
            }

            // 读取远程列表
            UpdateFileListReader remoteList = UpdateFileListReader.LoadData(updateData);
            if (remoteList == null)
            {
                if (deleDetail != null) deleDetail.Invoke("更新数据有错。");
                return false;
            }

            // Every path is resolved against localFolder first; a single entry pointing outside
            // it, such as "../x", rejects the whole update before anything is downloaded.
            foreach (FileItem i in remoteList.FileItems)
            {
                if (!IsInsideFolder(localFolder, i.RelativePath))
                {
                    if (deleDetail != null) deleDetail.Invoke("更新数据有错。");
                    return false;
                }
            }


            // 读取本地列表
            UpdateFileListReader localList = UpdateFileListReader.LoadFile(Path.Combine(localFolder, "HUpdate.LocalList.xml"));


            // 没有差异则不更新
            if (!UpdateFileListReader.IsUpdated(localList, remoteList))
            {
                return false;
            }

            // 找出远程数据中有不同于本地数据的项目
            List<DownloadedFileItem> downloadItems = new List<DownloadedFileItem>();
            foreach (FileItem i in remoteList.FileItems)
            {
                FileItem localItem = null;
                // A missing local list leaves localItem null for every entry, so every remote file
                // with a hash is downloaded.
                localList?.FileMap.TryGetValue(i.RelativePath, out localItem);
                // No action is needed for entries with no hash on either side, or with no remote
                // hash and no local entry. An entry with no remote hash but a local hash is kept
                // so that DoUpdateFile removes it.
                if (localItem != null && string.IsNullOrEmpty(localItem.Hash) && string.IsNullOrEmpty(i.Hash))
                {
                    continue;
                }

                if (localItem == null && string.IsNullOrEmpty(i.Hash))
                {
                    continue;
                }

                if (localItem == null || localItem.Hash != i.Hash)
                {
                    DownloadedFileItem newItem = new DownloadedFileItem(i);
                    downloadItems.Add(newItem);
                }
            }

            // The difference is computed before this first cancel check, so a cancel at this point
            // returns without downloading anything.
            if (cancelPreDownload)
            {
                if (deleDetail != null) deleDetail.Invoke("取消下载。");
                return false;
            }

            // 下载需要下载的项目
            errorInUpdate = false;
            if (!errorInUpdate)
            {
                int currentFileIndex = 1;
                // Each item gets an equal share of 0–100. With 4 items, filePercentage is 25, and
                // the second file at 50% reports 25*1 + 0.5*25 = 37.5, truncated to 37.
                double filePercentage = 100.0 / (downloadItems.Count);
                foreach (DownloadedFileItem i in downloadItems)
                {
                    bool failed;
                    bool complete;
                    Exception failException;
                    int oldPercentage;
                    // 删除的或空校验值一律跳过
                    if (string.IsNullOrEmpty(i.Hash))
                    {
                        continue;
                    }

                    complete = false;
                    failed = false;
                    bool skip = false;
                    failException = null;
                    // Starting at -1 makes the first progress event, even at 0%, get reported.
                    oldPercentage = -1;
                    // The cache name depends only on the download URL, so files left by an
                    // interrupted or failed run are found here and reused once their hash checks
                    // out.
                    string tempFilePath = GetLocalFileForLink(downloadBasePath, i.RemoteFileUrl(server));
                    i.TempFilePath = tempFilePath;
                    // 先看缓存中是否已有可用的
                    if (File.Exists(tempFilePath))
                    {
                        complete = true;
                    }

                    if (complete)
                    {
                        // 检验缓存是否可用
                        if (deleDetail != null) deleDetail.Invoke(string.Format("[{0}/{1}]正在校验：{2}", currentFileIndex, downloadItems.Count, i.RelativePath));
                        try
                        {
                            using (FileStream fs = new FileStream(tempFilePath, FileMode.Open, FileAccess.Read))
                            {
                                using (SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider())
                                {
                                    // BitConverter gives uppercase hex with dashes; removing the
                                    // dashes yields the 40-character form compared with the list's
                                    // Hash.
                                    string calcedHashString = BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", string.Empty);
                                    if (calcedHashString != i.Hash)
                                    {
                                        complete = false;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            complete = false;
                        }

                        // 如果缓存不可用，删除并重建
                        if (!complete)
                        {
                            try
                            {
                                // A corrupt or unreadable cached file is removed so the download
                                // can write a fresh one; a failed delete is ignored here.
                                File.Delete(tempFilePath);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else
                        {
                            // skip marks the cached file as already verified, so the check after
                            // the download section is not repeated.
                            skip = true;
                            i.TempFilePath= tempFilePath;
                        }
                    }

                    // 开始下载
                    if (!complete)
                    {
                        complete = false;
                        // 创建目录
                        try
                        {
                            if (!Directory.Exists(Path.GetDirectoryName(i.TempFilePath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(i.TempFilePath));
                            }
                        }
                        catch (Exception)
                        {
                            errorInUpdate = true;
                            if (deleDetail != null) deleDetail.Invoke(string.Format("创建目录{0}失败。", Path.GetDirectoryName(i.TempFilePath)));
                            break;
                        }
                        // 下载文件
                        using (WebClient wc = new WebClient())
                        {
                            // Records a cancel or error so it can be rethrown after the blocking
                            // wait below.
                            wc.DownloadFileCompleted += new AsyncCompletedEventHandler((object o, System.ComponentModel.AsyncCompletedEventArgs result) =>
                            {
                                if (result.Cancelled || result.Error != null)
                                {
                                    failed = true;
                                    failException = result.Error;
                                }
                                complete = true;
                            });

                            wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler((object o, DownloadProgressChangedEventArgs e) =>
                            {
                                // Cancelling from inside the progress handler aborts the running
                                // transfer; the resulting failure, or the flag check after the
                                // download, ends the loop.
                                if (cancelPreDownload)
                                {
                                    errorInUpdate = true;
                                    if (deleDetail != null)
                                    {
                                        deleDetail.Invoke("取消更新。");
                                    }
                                    wc.CancelAsync();
                                }
                                // Progress is passed on only when the per-file percentage changes,
                                // so the same value is not reported repeatedly.
                                if (e.ProgressPercentage != oldPercentage)
                                {
                                    if (deleProgress != null) deleProgress.Invoke((int)(filePercentage * (currentFileIndex - 1) + 1.0 * e.ProgressPercentage / 100 * filePercentage));
                                }
                                oldPercentage = e.ProgressPercentage;
                            });

                            try
                            {
                                if (deleDetail != null) deleDetail.Invoke(string.Format("[{0}/{1}]正在下载：{2}", currentFileIndex, downloadItems.Count, i.RelativePath));
                                // Blocks until the transfer finishes, so files are fetched one at
                                // a time in list order.
                                wc.DownloadFileTaskAsync(new Uri(i.RemoteFileUrl(server)), i.TempFilePath).GetAwaiter().GetResult();
                                if (failed)
                                {
                                    throw failException == null ? new Exception("No error message.") : failException;
                                }
                                // Guards against a transfer that reported completion but left no
                                // file at the cache path.
                                if (!File.Exists(i.TempFilePath))
                                {
                                    throw new Exception("下载的文件不存在。");
                                }
                            }
                            catch (Exception e)
                            {
                                if (deleDetail != null)
                                {
                                    deleDetail.Invoke(string.Format("下载文件{0}时出现了{1}错误，错误信息：{2}", i.RelativePath, e.GetType().FullName, e.Message));
                                }
                                errorInUpdate = true;
                                break;
                            }
                        }
                    }

                    // Also catches a cancel that arrived between transfers or while a cached file
                    // was being checked.
                    if (cancelPreDownload)
                    {
                        errorInUpdate = true;
                        if (deleDetail != null) deleDetail.Invoke("取消更新。");
                        break;
                    }


                    // 校验
                    if (!skip)
                    {
                        try
                        {
                            using (FileStream fs = new FileStream(i.TempFilePath, FileMode.Open, FileAccess.Read))
                            {
                                using (SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider())
                                {
                                    string calcedHashString = BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", string.Empty);
                                    if (calcedHashString != i.Hash)
                                    {
                                        if (deleDetail != null) deleDetail.Invoke(string.Format("校验文件{0}失败，给出的hash值为{1}，实际下载的hash值为{2}", i.RelativePath, i.Hash, calcedHashString));
                                        errorInUpdate = true;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            if (deleDetail != null) deleDetail.Invoke(string.Format("校验文件{0}时出现了{1}错误，错误信息：{2}", i.RelativePath, e.GetType().FullName, e.Message));
                            errorInUpdate = true;
                            break;
                        }
                    }
                    // Deletion entries leave through the continue above, so they do not advance
                    // this counter.
                    currentFileIndex++;
                }
            }

            if (!errorInUpdate)
            {
                if (deleDetail != null) deleDetail.Invoke("下载完成，开始更新。");
            }
            // DoUpdateFile rebuilds its own item list from the same two lists and finds the
            // downloaded files again by their cache paths.
            return (errorInUpdate) ? false : DoUpdateFile(server, updateData, localFolder, localList, remoteList, downloadBasePath, deleDetail, deleProgress);
        }

        public static String FixUrl(String url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }
            String fixedUrl = url;
            while (fixedUrl[fixedUrl.Length - 1] == '/')
            {
                fixedUrl = fixedUrl.Substring(0, fixedUrl.Length - 1);
                if (String.IsNullOrEmpty(fixedUrl))
                {
                    break;
                }
            }
            return fixedUrl;
        }

        /// <summary>
        /// Accepts a path only when its fully resolved form lies strictly below baseFolder. With
        /// base "/data/app", "a/b" passes, while "../x", an absolute path elsewhere, "." (the
        /// folder itself), an empty path, or anything GetFullPath rejects fails.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return false;
            }

            try
            {
                // The added separator stops a sibling folder such as "/data/app2" from matching
                // the prefix "/data/app".
                string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(Path.Combine(baseFolder, relativePath));
                return fullPath.StartsWith(basePath, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Maps a download URL to its cache file: the SHA-1 of the URL's UTF-16 bytes, in uppercase
        /// hex, becomes the file name under downloadBasePath/HUpdate/TEMP, so the same URL always
        /// reuses the same file.
        /// </summary>
        internal string GetLocalFileForLink(string downloadBasePath, string url)
        {
            using (SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider())
            {

                string urlHashString = BitConverter.ToString(sha.ComputeHash(Encoding.Unicode.GetBytes(url))).Replace("-", string.Empty);
                return Path.Combine(downloadBasePath, "HUpdate", "TEMP", urlHashString);
            }
        }

        /// <summary>
        /// Installs verified downloads in phases. It backs up every affected file to a .hbak copy
        /// and puts the new files in place. It then either drops the backups and saves the new
        /// list, or restores the backups. Returns true only if no phase failed or was cancelled.
        /// </summary>
        private bool DoUpdateFile(string url, byte[] updateData, string localFolder, UpdateFileListReader localList, UpdateFileListReader remoteList, string downloadBasePath, UpdateDetailInfoDelegate deleDetail, UpdateDownloadProgressDelegate deleProgress)
        {
            // 找出远程数据中有不同于本地数据的项目
            List<DownloadedFileItem> downloadItems = new List<DownloadedFileItem>();
            // Same comparison as DoUpdate but without its skips for entries lacking a hash. Each
            // temp path is recomputed from the item's URL and so matches the cache file DoUpdate
            // verified.
            foreach (FileItem i in remoteList.FileItems)
            {
                FileItem localItem = null;
                localList?.FileMap.TryGetValue(i.RelativePath, out localItem);
                if (localItem == null || localItem.Hash != i.Hash)
                {
                    DownloadedFileItem newItem = new DownloadedFileItem(i);
                    newItem.TempFilePath = GetLocalFileForLink(downloadBasePath, newItem.RemoteFileUrl(url));
                    downloadItems.Add(newItem);
                }
            }


            // Cancel is checked only here and again before files are placed; once placing starts,
            // it runs until the end or the first error.
            if (cancelUpdate)
            {
                if (deleDetail != null) deleDetail.Invoke("取消更新。");
                return false;
            }

            bool failed;
            // 移除旧文件
            failed = false;
            foreach (DownloadedFileItem i in downloadItems)
            {
                string fileFullPath = Path.Combine(localFolder, i.RelativePath);
                string fileBackupPath = fileFullPath + ".hbak";

                // Moving the current file aside keeps it for rollback and also frees the
                // destination, because File.Move below cannot overwrite an existing file.
                if (File.Exists(fileFullPath))
                {
                    try
                    {
                        // A backup left from an earlier run is deleted first, for the same reason.
                        if (File.Exists(fileBackupPath))
                        {
                            File.Delete(fileBackupPath);
                        }
                        File.Move(fileFullPath, fileBackupPath);
                    }
                    catch (Exception e)
                    {
                        if (deleDetail != null) deleDetail.Invoke(string.Format("备份文件{0}时出现了{1}错误，错误信息：{2}", fileFullPath, e.GetType().FullName, e.Message));
                        failed = true;
                        // A backup failure stops before any new file is placed; the rollback below
                        // then moves back the backups already made.
                        break;
                    }
                }
            }

            if (cancelUpdate)
            {
                failed = true;
                if (deleDetail != null) deleDetail.Invoke("取消更新。");
            }

            if (!failed)
            {
                foreach (DownloadedFileItem i in downloadItems)
                {
                    string fileFullPath = Path.Combine(localFolder, i.RelativePath);
                    // For deletion entries the old file has already moved to its .hbak name, so it
                    // disappears when backups are cleared on success and comes back on rollback.
                    if (string.IsNullOrEmpty(i.Hash))
                    {
                        try
                        {
                            File.Delete(fileFullPath);
                        }
                        catch (Exception e)
                        {
                            if (deleDetail != null) deleDetail.Invoke(string.Format("删除文件{0}时出现了{1}错误，错误信息：{2}", fileFullPath, e.GetType().FullName, e.Message));
                            failed = true;
                            break;
                        }
                        continue;
                    }

                    try
                    {
                        if (!Directory.Exists(Path.GetDirectoryName(fileFullPath)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(fileFullPath));
                        }

                        // Only files named style.css get androidStatusBarHeight appended, and the
                        // text goes into the cached file before it is moved into place.
                        if (Path.GetFileName(fileFullPath) == "style.css")
                        {
                            File.AppendAllText(i.TempFilePath, androidStatusBarHeight);
                        }
                        // Moving consumes the cache file; the rollback and the temp cleanup later
                        // use its absence to tell placed items from unplaced ones.
                        File.Move(i.TempFilePath, fileFullPath);
                    }
                    catch (Exception e)
                    {
                        if (deleDetail != null) deleDetail.Invoke(string.Format("移动文件{0}（临时位置{1}）时出现了{2}错误，错误信息：{3}", fileFullPath, i.TempFilePath, e.GetType().FullName, e.Message));
                        failed = true;
                        break;
                    }
                }

            }

            // Backup deletion errors are only reported; they do not turn a successful update into
            // a failure.
            if (!failed)
            {
                if (deleDetail != null) deleDetail.Invoke("更新完成，删除旧文件...");
                // 移除备份文件
                foreach (DownloadedFileItem i in downloadItems)
                {
                    string fileFullPath = Path.Combine(localFolder, i.RelativePath);
                    string fileBackupPath = fileFullPath + ".hbak";
                    if (File.Exists(fileBackupPath))
                    {
                        try
                        {
                            File.Delete(fileBackupPath);
                        }
                        catch (Exception e)
                        {
                            if (deleDetail != null) deleDetail.Invoke(string.Format("删除旧文件{0}时出现了{1}错误，错误信息：{2}", fileBackupPath, e.GetType().FullName, e.Message));
                        }
                    }
                }
            }

            if (failed)
            {
                if (deleDetail != null) deleDetail.Invoke("更新过程出错，还原旧文件...");
                // 恢复备份文件，移除本次新增的文件
                foreach (DownloadedFileItem i in downloadItems)
                {
                    string fileFullPath = Path.Combine(localFolder, i.RelativePath);
                    string fileBackupPath = fileFullPath + ".hbak";
                    // Items that had an old file get it back, replacing whatever new file is at
                    // that path.
                    if (File.Exists(fileBackupPath))
                    {
                        try
                        {
                            try
                            {
                                File.Delete(fileFullPath);
                            }
                            catch (Exception)
                            {
                            }
                            File.Move(fileBackupPath, fileFullPath);
                        }
                        catch (Exception e)
                        {
                            if (deleDetail != null) deleDetail.Invoke(string.Format("还原文件{0}时出现了{1}错误，错误信息：{2}", fileBackupPath, e.GetType().FullName, e.Message));
                        }
                    }
                    else if (!string.IsNullOrEmpty(i.Hash) && !File.Exists(i.TempFilePath))
                    {
                        // Reached when there was no old file and the cache file is gone, which
                        // means a newly added file was already moved in, so it is removed.
                        try
                        {
                            File.Delete(fileFullPath);
                        }
                        catch (Exception e)
                        {
                            if (deleDetail != null) deleDetail.Invoke(string.Format("删除新文件{0}时出现了{1}错误，错误信息：{2}", fileFullPath, e.GetType().FullName, e.Message));
                        }
                    }
                }
            }

            // 保存xml文件（出错时保留旧列表，以便下次重新更新）
            if (!failed)
            {
                try
                {
                    // FileMode.Create overwrites the old list with the exact remote bytes. A write
                    // failure is reported, but the method still returns true.
                    using (FileStream fs = new FileStream(Path.Combine(localFolder, "HUpdate.LocalList.xml"), FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(updateData, 0, updateData.Length);
                    }
                }
                catch (Exception)
                {
                    if (deleDetail != null) deleDetail.Invoke("Error saving xml file.");
                }
            }

            // 删除临时文件
            if (deleDetail != null) deleDetail.Invoke("删除临时文件...");
            foreach (DownloadedFileItem i in downloadItems)
            {
                if (i.TempFilePath == null)
                {
                    continue;
                }


                if (File.Exists(i.TempFilePath))
                {
                    try
                    {
                        // After a failure, cached downloads are kept because every TempFilePath
                        // here equals its computed cache path, so a retry can reuse them once
                        // their hashes check out. After success, only cache files still present
                        // are deleted.
                        if (failed && i.TempFilePath == GetLocalFileForLink(downloadBasePath, i.RemoteFileUrl(url)))
                        {
                            continue;
                        }

                        File.Delete(i.TempFilePath);
                        
                    }
                    catch (Exception e)
                    {
                        if (deleDetail != null) deleDetail.Invoke(string.Format("删除临时文件{0}时出现了{1}错误，错误信息：{2}", i.TempFilePath, e.GetType().FullName, e.Message));
                    }
                }
            }

            if (deleDetail != null) deleDetail.Invoke("更新过程结束。");
            // False after any backup, placement or cancel failure, even though the old files have
            // been restored.
            return !failed;
        }
    }
}
