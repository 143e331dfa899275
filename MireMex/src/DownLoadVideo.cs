/*
 * Downloads one video at a time into a per-video folder under a caller-supplied root. Metadata
 * JSON from getVideoJson picks one of two paths: a resumable MP4 transfer, or an encrypted path
 * that fetches an HLS playlist, a key through the native library and a zipped TS package that is
 * unpacked in place. Each instance holds the running video id, the in-flight request and the abort
 * and isDelete flags, so pauseDownload and deleteVideo, called from another thread, steer the
 * running call, which polls those flags between steps and inside every read loop. The static
 * account fields set by initAccountInfo feed both the native key call and the request signature in
 * uploadLog. Results come back as integer codes, and failures are also written to the log, raised
 * through OnError and posted by uploadLog.
 */
#define DEBUG
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.InteropServices;

namespace MireMex
{
    /// <summary>
    /// One instance runs one downloadVideo call at a time. currentVid, downloading and httpRequest
    /// are cleared on every return path of that method, so deleteVideo can tell whether its target
    /// is the running job.
    /// </summary>
    public class DownLoadVideo
    {
        /// <summary>
        /// Raised only by deleteVideoLater. status is true both when files were removed and when
        /// the video folder did not exist, and false only when deletion threw.
        /// </summary>
        public delegate void OnDeleteInfoHandler(bool status, string videoId, int bitRate, string msg);
        public event OnDeleteInfoHandler OnDeleteInfo;
        /// <summary>
        /// Raised when the requested definition is lowered, either to df_num when fewer definitions
        /// exist or to 1 when the requested TS size is zero. It carries the requested and the
        /// actual value.
        /// </summary>
        public delegate void OnCurrentBitRateHandler(string videoId, int inputBitRate, int realBitRate);
        public event OnCurrentBitRateHandler OnCurrentBitRate;
        /// <summary>
        /// Raised at most about once a second inside the MP4 and TS read loops, and once more when
        /// a TS package finishes. receivedBytes includes bytes already on disk from an earlier
        /// resumed attempt.
        /// </summary>
        public delegate void OnDownloadProgressHandler(string videoId, long receivedBytes, long totalBytes, DownLoadVideo obj);
        public event OnDownloadProgressHandler OnDownloadProgress;
        /// <summary>
        /// Raised by uploadLog before its upload attempt, with the same code and message that are
        /// posted.
        /// </summary>
        public delegate void onErrorHandler(String videoId, long errCode, string errMsg, DownLoadVideo obj);
        public event onErrorHandler OnError;

        /// <summary>
        /// Compared with the id passed to deleteVideo: a match while downloading is true turns the
        /// delete into a flag for the running loop instead of an immediate file removal.
        /// </summary>
        private String currentVid = "";
        private int currentbitRate;
        private bool downloading = false;
        /// <summary>
        /// Set by pauseDownload and cleared at the start of downloadVideo. It is read after every
        /// network step and inside every read and unzip loop, and it leads to return code 1 with
        /// any partial files kept for resuming.
        /// </summary>
        public bool abort = false;
        /// <summary>
        /// Set by deleteVideo when it targets the running video and cleared at the start of
        /// downloadVideo. It leads to return code 2, after which downloadVideo removes that video's
        /// files through deleteVideoLater.
        /// </summary>
        public bool isDelete = false;
        /// <summary>
        /// Holds the MP4 or TS package request while it runs so deleteVideo can call Abort on it.
        /// The aborted response then throws inside a read, and the catch blocks map that to 1 or 2
        /// from the flags.
        /// </summary>
        private HttpWebRequest httpRequest;
        /// <summary>
        /// Result of the most recent deleteVideoLater call; deleteVideo reads it right after a
        /// synchronous delete to choose its return value.
        /// </summary>
        public bool deleteSuc = false;
        /// <summary>
        /// The three account fields are static, so every instance shares the values from the last
        /// successful initAccountInfo call.
        /// </summary>
        private static String user_id = "";
        private static String secret_key = "";
        private static String read_token = "";
        /// <summary>
        /// Shared by all instances; every step of a download writes here.
        /// </summary>
        public static LogWrite mylog = new LogWrite();

        /// <summary>
        /// The caller treats a return of 0, together with a "&lt;base&gt;_&lt;bitRate&gt;.key" file
        /// appearing in the directory passed as pDirect, as a successful key fetch. Strings are
        /// marshalled as ANSI using the cdecl convention.
        /// </summary>
        [DllImport("TormezoCore.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int downloadkey(string pVideoPoolID, int nBitrate, string pTormezoReadToken, string pTormezoPrikey, string pTormezoUserId, string pDirect);


        /// <summary>
        /// Stores the three values only when all of them are non-empty and then returns 0.
        /// Otherwise it returns -1 and keeps the earlier values. Null arguments throw at Equals, so
        /// callers must pass strings.
        /// </summary>
        public int initAccountInfo(String userId, String secretKey, String readToken)
        {
            mylog.Debug("initAccountInfo");
            int ret = 0;
            if (!userId.Equals("") && !secretKey.Equals("") && !readToken.Equals(""))
            {
                user_id = userId;
                secret_key = secretKey;
                read_token = readToken;
            }
            else ret = -1;
            return ret;
        }

        /// <summary>
        /// Returns the byte size for the requested definition, or -1 on any failure. The definition
        /// is clamped to df_num, and encrypted videos fall back to definition 1 when the requested
        /// TS size is zero. Example: bitRate 3 with df_num 2 reads tsfilesize[1] or filesize[1]. A
        /// bitRate below 1 gives a negative index, which throws and ends in the catch with -1.
        /// </summary>
        public long getFileSize(String videoId, int bitRate)
        {
            long fileSize = -1;
            try
            {
                String videoJson = getVideoJson(videoId);
                // getVideoJson returns "" when its last attempt got an empty body and "NETERROR"
                // when its last attempt threw, so both sentinels mean no usable metadata.
                if (!videoJson.Equals("") && !videoJson.Equals("NETERROR"))
                {
                    mylog.Debug(videoId + "  get videojson success videojson:");
                    JObject json_obj = (JObject)JsonConvert.DeserializeObject(videoJson);
                    int dfNum = json_obj.Value<int>("df_num");
                    // Definitions are numbered from 1, and df_num is the highest one the video
                    // has.
                    if (bitRate > dfNum) 
                    {
                        mylog.Debug(videoId + "  bitRate change to " + dfNum);
                        bitRate = dfNum;
                    }
                    // A seed of "1" marks an encrypted video whose size is the TS package. Any
                    // other value reads the MP4 size list.
                    String seed = json_obj["seed"].ToString();
                    if (seed.Equals("1"))
                    {
                        // The JSON arrays are indexed from 0, hence bitRate - 1.
                        String tsSize = json_obj["tsfilesize"][bitRate - 1].ToString();
                        if (tsSize.Equals("0"))
                        {
                            // A zero size means that definition has no package, so the first
                            // definition is tried, matching the fallback in downloadVideo.
                            tsSize = json_obj["tsfilesize"][0].ToString();
                            if (tsSize.Equals("0"))
                            {
                                String errMsg = videoId + "  tsfileSize is 0 bitRate:1";
                                mylog.Error(errMsg);
                                // The -1 result is passed as the error code in this report.
                                uploadLog(videoId, fileSize, errMsg);
                                return fileSize;
                            }
                            mylog.Debug(videoId + "  bitRate change to 1");
                            bitRate = 1;
                        }
                        // The size string is parsed as a 64-bit integer, and a non-numeric value
                        // throws into the catch below.
                        return Convert.ToInt64(tsSize);
                    }
                    else
                    {
                        String mp4Size = json_obj["filesize"][bitRate - 1].ToString();
                        return Convert.ToInt64(mp4Size);
                    }
                }
                else
                {
                    String errMsg = videoId + "  videojson get Fail";
                    mylog.Error(errMsg);
                    uploadLog(videoId, fileSize, errMsg);
                    return fileSize;
                }
            }
            catch (Exception)
            {
                String errMsg = videoId + "  getFileSize Fail";
                mylog.Error(errMsg);
                uploadLog(videoId, fileSize, errMsg);
                return fileSize;
            }
        }

        /// <summary>
        /// Return codes: 0 done, 1 paused, 2 deleted, -1 bad arguments, -2 outflow, -3 timeoutflow,
        /// -4 metadata or unexpected error, -5 no TS package, -6 key, -7 MP4, -8 playlist, -9
        /// unzip, -10 package request, -11 incomplete package. Files go to directPath +
        /// "video/&lt;id&gt;/". The whole sequence repeats up to three times, and only while the
        /// code is -6 or lower.
        /// </summary>
        public int downloadVideo(String videoId, int bitRate, string directPath)
        {
            mylog.Debug(videoId + "  start downloadVideo" + " bitRate:" + bitRate + "  directPath:" + directPath);
            downloading = true;
            currentVid = videoId;
            currentbitRate = bitRate;
            // Keeps the caller's root because directPath is extended below, and deleteVideoLater
            // expects the root and builds the video folder itself.
            String tmpDirectPath = directPath;
            String tsFilePath = "";
            String baseName = "";
            String zipFilePath = "";
            String mp4FilePath = "";
            abort = false;
            isDelete = false;
            int ret = 0;
            String errMsg = "";
            String vid = videoId;
            // Only definitions 1 to 3 are accepted; any other value returns -1 without touching
            // the disk.
            bool bitRateLegal = bitRate.Equals(1) || bitRate.Equals(2) || bitRate.Equals(3);
            try
            {
                // The id must be exactly 34 characters. The file base name drops its last two, so
                // a 34-character id gives a 32-character base and names such as "<base>_2.mp4".
                if (vid.Length.Equals(34) && bitRateLegal)
                {
                    // Paths are built by string concatenation, so directPath must already end with
                    // a separator.
                    directPath = directPath + "video/" + vid + "/";
                    if (!Directory.Exists(directPath))
                    {
                        System.IO.Directory.CreateDirectory(directPath);
                    }
                    baseName = vid.Substring(0, vid.Length - 2);
                    // At most three passes. The check at the bottom of the loop ends it early for
                    // every code above -6.
                    for (int i = 0; i < 3; i++)
                    {
                        String videoJson = getVideoJson(vid);
                        // getVideoJson cannot be interrupted because it uses its own request, so
                        // pause and delete are only noticed once it returns.
                        if (abort)
                        {
                            ret = 1;
                            httpRequest = null;
                            downloading = false;
                            currentVid = "";
                            return ret;
                        }
                        if (isDelete)
                        {
                            ret = 2;
                            httpRequest = null;
                            currentVid = "";
                            downloading = false;
                            deleteVideoLater(videoId, bitRate, tmpDirectPath);
                            return ret;
                        }
                        if (!videoJson.Equals("") && !videoJson.Equals("NETERROR"))
                        {
                            mylog.Debug(videoId + "  get videojson success videojson:");
                            try
                            {
                                // Any parsing or missing-key exception in this block is caught
                                // below and returned at once, without a further pass.
                                JObject json_obj = (JObject)JsonConvert.DeserializeObject(videoJson);
                                bool outflow = json_obj.Value<bool>("outflow");
                                bool tflow = json_obj.Value<bool>("timeoutflow");
                                // The outflow and timeoutflow flags end the attempt with -2 and
                                // -3, and those codes also stop the outer loop.
                                if (outflow)
                                {
                                    errMsg = videoId + "  outflow true: ret = -2";
                                    mylog.Error(errMsg);
                                    ret = -2;
                                }
                                else if (tflow)
                                {
                                    errMsg = videoId + "  timeoutflow true: ret = -3";
                                    mylog.Error(errMsg);  
                                    ret = -3;
                                }
                                else
                                {
                                    int dfNum = json_obj.Value<int>("df_num");
                                    int defBitRate = bitRate;
                                    // Example: a request for 3 when df_num is 2 raises
                                    // OnCurrentBitRate(id, 3, 2) and uses definition 2 from then
                                    // on, including in file names and later deletes.
                                    if (bitRate > dfNum)
                                    {
                                        if (OnCurrentBitRate != null)
                                        {
                                            OnCurrentBitRate(videoId, defBitRate, dfNum);
                                        }
                                        bitRate = dfNum;
                                    }                                      
                                    String seed = json_obj["seed"].ToString();
                                    // "0" means an unencrypted MP4 and "1" an encrypted HLS
                                    // package.
                                    if (seed.Equals("0"))
                                    {
                                        mylog.Debug(videoId + "  non encryption video");
                                        String mp4Url = json_obj["mp4"][bitRate - 1].ToString();
                                        // Definition 2 gives "<dir><base>_2.mp4". An existing file
                                        // at this path is resumed, not replaced.
                                        mp4FilePath = directPath + baseName + "_" + bitRate + ".mp4";
                                        ret = downloadMp4(mp4Url, mp4FilePath, vid, bitRate, tmpDirectPath);
                                    }
                                    else if (seed.Equals("1"))
                                    {
                                        // When the chosen definition has a zero package size,
                                        // definition 1 is used. When that is zero too the call
                                        // returns -5 at once, with no retry and no delete check.
                                        String tsSize = json_obj["tsfilesize"][bitRate - 1].ToString();
                                        if (tsSize.Equals("0"))
                                        {
                                            tsSize = json_obj["tsfilesize"][0].ToString();
                                            if (tsSize.Equals("0"))
                                            {
                                                ret = -5;
                                                httpRequest = null;
                                                currentVid = "";
                                                downloading = false;
                                                errMsg = videoId + "  tsfileSize is 0 :ret = -5";
                                                mylog.Error(errMsg);
                                                return ret;
                                            }
                                            if (OnCurrentBitRate != null)
                                            {
                                                OnCurrentBitRate(vid, defBitRate, 1);
                                            }
                                            mylog.Debug(videoId + "  bitRate change to 1");
                                            bitRate = 1;
                                        }
                                        mylog.Debug(videoId + "  encryption video");
                                        String packageUrl = json_obj["packageUrl"][bitRate - 1].ToString();
                                        // Every file name here contains "<base>_<bitRate>", the
                                        // same resName that downloadM3u8 uses to find lines to
                                        // rewrite and that deleteVideoLater uses to match files.
                                        zipFilePath = directPath + "package_" + baseName + "_" + bitRate + ".zip";
                                        tsFilePath = directPath + baseName + "_" + bitRate + "_0.ts";
                                        String hlsUrl = json_obj["hls"][bitRate - 1].ToString();
                                        String m3u8FilePath = directPath + baseName + "_" + bitRate + ".m3u8";
                                        String resName = baseName + "_" + bitRate;
                                        // Up to three playlist attempts. When the loop ends, ret
                                        // holds the code of the last attempt.
                                        int retry = 3;
                                        while (retry > 0)
                                        {
                                            ret = downloadM3u8(videoId, hlsUrl, m3u8FilePath, resName, directPath);
                                            if (abort)
                                            {
                                                mylog.Debug(videoId + "  pause after download m3u8");
                                                ret = 1;
                                                httpRequest = null;
                                                currentVid = "";
                                                downloading = false;
                                                return ret;
                                            }
                                            // Only a failed attempt is logged and counted; a
                                            // success leaves the loop at once.
                                            if (ret != 0)
                                            {
                                                errMsg = videoId + "  m3u8 download fail :  ret = -8";
                                                mylog.Error(errMsg);
                                            }
                                            else break;
                                            retry--;
                                        }
                                        // A delete is checked only after the retry loop, so a
                                        // delete request during playlist fetching waits for all
                                        // attempts to finish.
                                        if (isDelete)
                                        {
                                            mylog.Debug(videoId + "  delete after download m3u8");
                                            ret = 2;
                                            httpRequest = null;
                                            currentVid = "";
                                            downloading = false;
                                            deleteVideoLater(videoId, bitRate, tmpDirectPath);
                                            return ret;
                                        }
                                        // Success needs both a 0 code and the rewritten playlist
                                        // on disk; otherwise the attempt ends with -8.
                                        if (ret == 0 && File.Exists(m3u8FilePath))
                                        {
                                            mylog.Debug(videoId + "  m3u8 download success");
                                            String keyFilePath = directPath + baseName + "_" + bitRate + ".key";
                                            // Up to three key attempts. An exception from the
                                            // native call, for example when the library cannot be
                                            // loaded, is mapped to -6 and retried like a non-zero
                                            // return.
                                            int keyRetry = 3;
                                            while (keyRetry > 0)
                                            {
                                                try
                                                {
                                                    mylog.Debug(videoId + "  start download key");
                                                    ret = downloadkey(baseName, bitRate, read_token, secret_key, user_id, directPath);
                                                    if (abort)
                                                    {
                                                        mylog.Debug(videoId + "  pause after download key");
                                                        ret = 1;
                                                        httpRequest = null;
                                                        currentVid = "";
                                                        downloading = false;
                                                        return ret;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ret = -6;
                                                    mylog.Error(videoId + "  key download fail :  ret = -6  ex:" + ex.Message);
                                                }

                                                if (ret != 0)
                                                {
                                                    errMsg = videoId + "  key download fail :  ret = -6";
                                                    mylog.Error(errMsg);
                                                }
                                                else break;
                                                keyRetry--;
                                            }
                                            if (isDelete)
                                            {
                                                mylog.Debug(videoId + "  delete after download key");
                                                ret = 2;
                                                httpRequest = null;
                                                currentVid = "";
                                                downloading = false;
                                                deleteVideoLater(videoId, bitRate, tmpDirectPath);
                                                return ret;
                                            }
                                            // The key file must exist after a 0 return; otherwise
                                            // the result is -6, which triggers another outer pass.
                                            if (ret == 0 && File.Exists(keyFilePath))
                                            {
                                                mylog.Debug(videoId + "  key download success ");
                                                // downloadTS runs twice. The second call returns 0
                                                // at once when the first TS file already exists, and
                                                // otherwise resumes or retries the package, so ret
                                                // reflects the second call.
                                                for (int j = 0; j < 2; j++)
                                                {
                                                    ret = downloadTS(packageUrl, zipFilePath, vid, bitRate, directPath, tmpDirectPath, tsFilePath);
                                                    if (ret == 0)  mylog.Debug(videoId + " ts package download success ");
                                                }
                                            }
                                            else
                                            {
                                                ret = -6;
                                            }

                                        }
                                        else
                                        {
                                            ret = -8;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception raised while abort is set, such as from an aborted
                                // request, is reported as a pause (1) and not as -4. A pending
                                // delete overrides either code with 2.
                                if (!abort)
                                {
                                    ret = -4;
                                    errMsg = videoId + "  exception1 error: ret = -4 ex:" + ex.Message;
                                    mylog.Error(errMsg);
                                }
                                else
                                {
                                    ret = 1;
                                    errMsg = videoId + "  pause ex: ret = 1 ex:" + ex.Message;
                                    mylog.Debug(errMsg);
                                }
                                if (isDelete)
                                {
                                    ret = 2;
                                    deleteVideoLater(videoId, bitRate, tmpDirectPath);
                                }
                                httpRequest = null;
                                currentVid = "";
                                downloading = false;
                                return ret;
                            }
                        }
                        else
                        {
                            ret = -4;
                            errMsg = videoId + "  get videojson error: ret = -4";
                            mylog.Error(errMsg);
                        }
                        // Codes 0, 1, 2 and -2 to -5 end the loop. Codes -6 to -11 start another
                        // pass with fresh metadata, so a failed key, playlist or package is
                        // retried up to three times in total.
                        if (ret > -6)
                        {
                            break;
                        }

                    }
                }
                else
                {
                    ret = -1;
                    errMsg = videoId + "  params input error: ret = -1";
                    mylog.Error(errMsg);
                }
            }
            catch (Exception ex)
            {
                // Covers errors outside the per-pass handler, such as failing to create the video
                // folder, using the same pause and delete rules.
                if (!abort)
                {
                    ret = -4;
                    errMsg = videoId + "  exception2 error: ret = -4 ex:" + ex.Message;
                    mylog.Error(errMsg);
                }
                else
                {
                    ret = 1;
                }
                if (isDelete)
                {
                    ret = 2;
                    deleteVideoLater(videoId, bitRate, tmpDirectPath);
                }
                httpRequest = null;
                currentVid = "";
                downloading = false;
                return ret;
            }
            // Helpers that saw isDelete during a transfer return 2 here, and this check is where
            // their partial files are removed.
            if (isDelete)
            {
                ret = 2;
                deleteVideoLater(videoId, bitRate, tmpDirectPath);
            }
            httpRequest = null;
            currentVid = "";
            downloading = false;
            return ret;
        }

        /// <summary>
        /// Only raises the flag. A read that is blocked waiting for data ends with the next chunk
        /// or when its 30-second read timeout expires, and the running call then returns 1.
        /// </summary>
        public void pauseDownload()
        {
            abort = true;
        }

        /// <summary>
        /// For the running video it sets isDelete, aborts the active request and returns 0 at once.
        /// Removal then happens on the download thread and is reported through OnDeleteInfo. For
        /// any other video it deletes synchronously and returns -1 when the folder was missing or
        /// deletion failed.
        /// </summary>
        public int deleteVideo(String videoId, int bitRate, string directPath)
        {
            int ret = 0;
            if (videoId.Equals(currentVid) && downloading)
            {
                isDelete = true;
                if (httpRequest != null)
                {
                    httpRequest.Abort();
                }
            }
            else
            {
                deleteVideoLater(videoId, bitRate, directPath);
                if (deleteSuc != true)
                {
                    ret = -1;
                }
            }
            return ret;
        }

        /// <summary>
        /// Removes every file in dpath + "video/&lt;id&gt;/" whose name contains
        /// "&lt;base&gt;_&lt;bitRate&gt;", then removes the folder if nothing is left. Example:
        /// definition 2 matches the .mp4, .m3u8, .key, package zip and "_2_0.ts" files of that
        /// definition, and leaves other definitions alone.
        /// </summary>
        public void deleteVideoLater(string videoId, int bitRate, string dpath)
        {
           
            try
            {
                string videoPath = dpath + "video/" + videoId + "/";
                if (Directory.Exists(videoPath))
                {
                    // An id shorter than two characters makes Substring throw, which lands in the
                    // catch and reports a failed delete.
                    string baseName = videoId.Substring(0, videoId.Length - 2);
                    string resName = baseName + "_" + bitRate;
                    DirectoryInfo di = new DirectoryInfo(videoPath);
                    foreach (FileInfo d in di.GetFiles())
                    {
                        if (d.Name.Contains(resName))
                        {
                            if (File.Exists(videoPath + d.Name)) File.Delete(videoPath + d.Name);
                        }
                    }
                    string[] dirs = Directory.GetFileSystemEntries(videoPath);
                    // GetFileSystemEntries counts subfolders too, so the folder stays while any
                    // file of another definition or any unpacked subfolder remains.
                    if (dirs.Length == 0)
                    {
                        Directory.Delete(videoPath);
                    }
                    deleteSuc = true;
                    mylog.Debug(videoId + "  delete video success");
                    if (OnDeleteInfo != null)
                        OnDeleteInfo(true, videoId, bitRate, "删除成功");
                }
                else
                {
                    // A missing folder still raises OnDeleteInfo with status true, but deleteSuc
                    // is false, so deleteVideo returns -1.
                    deleteSuc = false;
                    mylog.Debug(videoId + " does not exsit");
                    if (OnDeleteInfo != null)
                        OnDeleteInfo(true, videoId, bitRate, "文件夹不存在");
                }

            }
            catch
            {
                deleteSuc = false;
                mylog.Error(videoId + "  delete video fail");
                if (OnDeleteInfo != null)
                    OnDeleteInfo(false, videoId, bitRate, "删除失败");
            }
        }

        /// <summary>
        /// Resumes from the existing file length with an HTTP Range request and expects the
        /// server's Content-Length to cover only the remaining bytes. Example: 1,000 bytes on disk
        /// plus a Content-Length of 4,000 gives a total of 5,000, and the result is 0 only when the
        /// file ends at 5,000 bytes. A 416 response, for a range that starts at or past the end, is
        /// treated as complete.
        /// </summary>
        private int downloadMp4(String url, String filePath, String video_id, int bitRate, String dpath)
        {
            int ret = 0;
            String errMsg = "";
            try
            {
                FileStream fs;
                long existLen = 0;
                long totalLen = 0;
                if (File.Exists(filePath))
                {
                    // OpenWrite opens at position 0 without truncating, so seeking by the length
                    // from there moves to the end of the existing data.
                    fs = File.OpenWrite(filePath);
                    existLen = fs.Length;
                    fs.Seek(existLen, SeekOrigin.Current);
                }
                else
                {
                    fs = new FileStream(filePath, FileMode.Create);
                    existLen = 0;
                }
                try
                {
                    // A pause or delete that arrived during metadata or setup is honoured before
                    // any request is sent.
                    if (abort)
                    {
                        ret = 1;
                        fs.Close();
                        return ret;
                    }
                    if (isDelete)
                    {
                        ret = 2;
                        fs.Close();
                        return ret;
                    }
                    // Stored in the field, not in a local, so deleteVideo can abort this transfer.
                    httpRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                    httpRequest.UserAgent = "tormezo_vod_pc_dotnet_sdk";
                    // Requests the bytes from existLen to the end; with an empty file this is the
                    // whole resource.
                    httpRequest.AddRange("bytes",existLen);
                    HttpWebResponse webRes = (HttpWebResponse)httpRequest.GetResponse();
                    WebHeaderCollection webResHeaders = webRes.Headers;
                    // A missing Content-Length header converts to 0, which makes the expected
                    // total equal to the bytes already on disk.
                    totalLen = Convert.ToInt64(webResHeaders.Get("Content-Length")) + existLen;
                    if (webRes != null)
                    {
                        byte[] bArr = new byte[4096];
                        using (Stream stream = webRes.GetResponseStream())
                        {
                            // Each read waits at most 30 seconds for data before throwing into the
                            // catch below.
                            stream.ReadTimeout = 30000;
                            long newLen = 0;
                            int size = stream.Read(bArr, 0, bArr.Length);
                            // Elapsed time since the Unix epoch serves only as the clock for
                            // throttling progress events.
                            TimeSpan oldTime = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);

                            // The loop ends at end of stream or when either flag is raised. Bytes
                            // already written stay on disk so the next call can resume from them.
                            while (size > 0 && !abort && !isDelete)
                            {

                                fs.Write(bArr, 0, size);
                                newLen += size;
                                size = stream.Read(bArr, 0, bArr.Length);
                                fs.Flush();
                                TimeSpan newTime = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
                                double time = newTime.TotalSeconds - oldTime.TotalSeconds;
                                if (time > 1)
                                {
                                    if (OnDownloadProgress != null)
                                    {
                                        OnDownloadProgress(video_id, newLen + existLen, totalLen, this);
                                    }
                                    oldTime = newTime;
                                }
                            }
                            fs.Close();
                            stream.Close();
                            webRes.Close();
                            // On pause or delete the partial file is left as it is; for a delete,
                            // downloadVideo removes it afterwards.
                            if (abort)
                            {
                                ret = 1;
                                return ret;
                            }
                            if (isDelete)
                            {
                                ret = 2;
                                return ret;
                            }
                            FileInfo f = new FileInfo(filePath);
                            // Only a file exactly as long as the expected total counts as done. A
                            // shorter or longer file gives -7, and downloadVideo then starts
                            // another pass.
                            if (f.Length == totalLen)
                            {
                                ret = 0;

                            }
                            else
                            {
                                ret = -7;
                                errMsg = video_id + " mp4 download not completed but finish: ret = -7 LocalS/ExistS/TotalS: " + f.Length + "/" + existLen + "/" + totalLen;
                                mylog.Error(errMsg);
                                uploadLog(video_id, ret, errMsg);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // The 416 response is read from the WebException. Any other exception,
                    // including one thrown by an aborted request, first becomes -7 and is
                    // reported.
                    HttpWebResponse errRes = (ex as WebException)?.Response as HttpWebResponse;
                    if (errRes != null && errRes.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                    {
                        errRes.Close();
                        fs.Close();
                        return 0;
                    }
                    ret = -7;
                    errMsg = video_id + "  mp4 download fail1 :  ret = -7 ex:" + ex.Message + " stackTrace:" + ex.StackTrace;
                    mylog.Error(errMsg);
                    uploadLog(video_id, ret, errMsg);
                    fs.Close();
                    // The pause and delete flags override the code after the report is sent, so an
                    // interrupted transfer returns 1 or 2.
                    if (abort)
                    {
                        mylog.Debug(video_id + "  pause Exception during download mp4");
                        ret = 1;
                    }
                    if (isDelete)
                    {
                        mylog.Debug(video_id + "  delete Exception during download mp4");
                        ret = 2;
                    }
                    return ret;
                }
            }
            catch (Exception ex)
            {
                // Reached when the local file cannot be opened or created.
                ret = -7;
                errMsg = video_id + "  mp4 download fail2 :  ret = -7  ex:" + ex.Message + " stackTrace:" + ex.StackTrace;
                mylog.Error(errMsg);
                uploadLog(video_id, ret, errMsg);
            }
            return ret;
        }

        /// <summary>
        /// Saves the playlist to filePath and rewrites it in place. Each line containing resName is
        /// changed: the key line has the text between its first and last double quotes replaced by
        /// directPath + "&lt;resName&gt;.key", and any other such line becomes directPath plus the
        /// text after its last "/". Lines without resName, such as tags, are kept unchanged.
        /// </summary>
        private int downloadM3u8(String videoId, String url, String filePath, String resName, String directPath)
        {
            int ret = 0;
            WebClient wc = null;
            StreamReader reader = null;
            try
            {
                wc = new WebClient();
                wc.DownloadFile(new Uri(url), filePath);
                // The file is read twice: arr receives the lines to be written back, and reader
                // supplies the same lines one by one for inspection.
                String[] arr = File.ReadAllLines(filePath);//读取文件所有的行，赋给array[]  
                String line;
                reader = new StreamReader(filePath, System.Text.Encoding.Default);
                string keyName = resName + ".key";

                for (int i = 0; i < arr.Length; i++)      //循环读取数组arr中读取到的行    
                {
                    line = reader.ReadLine();         //读取一行放到line中    
                    if (line.Contains(resName))
                    {
                        if (line.Contains(keyName))
                        {
                            int firstQuote = line.IndexOf("\"");
                            int lastQuote = line.LastIndexOf("\"");
                            string oldKeyName = line.Substring(firstQuote + 1, lastQuote - firstQuote - 1);
                            // Replace swaps every occurrence of the quoted URI on that line for
                            // the local key path.
                            arr[i] = line.Replace(oldKeyName, directPath +  keyName);
                        }
                        else
                        {
                            int lastSlash = line.LastIndexOf("/");
                            string fileName = line.Substring(lastSlash + 1, line.Length - lastSlash - 1);
                            // Example: a segment line ending in "/<resName>_0.ts" becomes
                            // "<directPath><resName>_0.ts", so playback reads local files.
                            arr[i] =directPath  + fileName;
                        }
                    }
                }
                reader.Close();   //关闭兑StreamReader类中的数据的读取，并且释放流。  
                File.WriteAllLines(filePath, arr);//将数组集合里面的字符串迭代累加到m3u8中
                // The rewritten playlist must exist on disk for the call to return 0;
                // downloadVideo checks this again.
                if (!File.Exists(filePath))
                {
                    String errMsg = videoId + "  m3u8 download fail , file not exists:  ret = -8 ";
                    mylog.Error(errMsg);
                    ret = -8;
                    uploadLog(videoId, ret, errMsg);
                }
            }
            catch(Exception ex)
            {
                ret = -8;
                String errMsg = videoId + "  m3u8 download fail :  ret = -8 ex:" + ex.Message;
                mylog.Error(errMsg);
                uploadLog(videoId, ret, errMsg);
                // Debug.Print is compiled in because DEBUG is defined at the top of this file.
                Debug.Print(ex.Message);
            }
            finally
            {
                // Runs on both paths and closes the reader and client even when the download or
                // rewrite threw.
                if (reader != null) reader.Close();
                if (wc != null) wc.Dispose();
            }

            return ret;
        }
        /// <summary>
        /// Fetches the zipped TS package into filePath with the same resume scheme as downloadMp4,
        /// then unzips it into directPath and deletes the zip. Returns 0 once the first TS file
        /// exists, 1 or 2 for pause or delete, -9 for an unzip failure, -10 for a request failure
        /// and -11 for a length mismatch.
        /// </summary>
        private int downloadTS(String url, String filePath, String video_id, int bitRate,String directPath,String dirPath, String tsPath)
        {
            int  ret = 0;
            int responseCode = -1;
            String errMsg = "";
            FileStream fs = null;
            // The presence of "<base>_<n>_0.ts" counts as already unpacked, so the package is not
            // fetched again.
            if (File.Exists(tsPath))
            {
                mylog.Debug(video_id + "  file already exists ");
                return ret = 0;
            }
            try
            {

                long existLen = 0;
                long totalLen = 0;
                if (File.Exists(filePath))
                {
                    // Opens an existing partial zip without truncating and moves to its end, so
                    // the Range request below resumes from there.
                    fs = File.OpenWrite(filePath);
                    existLen = fs.Length;
                    fs.Seek(existLen, SeekOrigin.Current);
                }
                else
                {
                    fs = new FileStream(filePath, FileMode.Create);
                    existLen = 0;
                }

                try
                {
                    if (abort)
                    {
                        ret = 1;
                        httpRequest = null;
                        fs.Close();
                        mylog.Debug(video_id + "  pause before download ts package");
                        return ret;
                    }
                    if (isDelete)
                    {
                        ret = 2;
                        httpRequest = null;
                        fs.Close();
                        mylog.Debug(video_id + "  delete before download ts package");
                        return ret;
                    }
                    // Stored in the field so deleteVideo can abort the package transfer.
                    httpRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                    httpRequest.UserAgent = "tormezo_vod_pc_dotnet_sdk";                   
                    httpRequest.AddRange("bytes", existLen);
                    mylog.Debug(video_id + "  begin download ts package");
                    HttpWebResponse webRes = (HttpWebResponse)httpRequest.GetResponse();
                    WebHeaderCollection webResHeaders = webRes.Headers;
                    responseCode = (int)webRes.StatusCode;
                    mylog.Debug(video_id + "  responseCode:" + responseCode);
                    // Same total rule as for MP4: the server's Content-Length plus bytes already
                    // on disk.
                    totalLen = Convert.ToInt64(webResHeaders.Get("Content-Length")) + existLen;
                    if (webRes != null)
                    {
                        byte[] bArr = new byte[4096];
                        using (Stream stream = webRes.GetResponseStream())
                        {
                            stream.ReadTimeout = 30000;
                            long newLen = 0;
                            int size = stream.Read(bArr, 0, bArr.Length);
                            TimeSpan oldTime = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);

                            while (size > 0 && !abort && !isDelete)
                            {

                                fs.Write(bArr, 0, size);
                                newLen += size;
                                size = stream.Read(bArr, 0, bArr.Length);
                                fs.Flush();
                                TimeSpan newTime = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
                                double time = newTime.TotalSeconds - oldTime.TotalSeconds;
                                if (time > 1)
                                {
                                    if (OnDownloadProgress != null)
                                    {
                                        OnDownloadProgress(video_id, newLen + existLen, totalLen, this);
                                    }
                                    oldTime = newTime;
                                }
                            }
                            fs.Close();
                            stream.Close();
                            webRes.Close();

                            if (abort)
                            {
                                mylog.Debug(video_id + "  pause during download ts package");
                                ret = 1;
                                return ret;
                            }
                            if (isDelete)
                            {
                                mylog.Debug(video_id + "  delete during download ts package");
                                ret = 2;
                                return ret;
                            }
                            // A final progress event after a complete read, since the throttled
                            // loop may have skipped the last second.
                            if (OnDownloadProgress != null)
                            {
                                OnDownloadProgress(video_id, newLen + existLen, totalLen, this);
                            }
                            FileInfo f = new FileInfo(filePath);
                            // Only a zip of exactly the expected length is unpacked. Otherwise the
                            // result is -11 and the partial zip stays for the next attempt.
                            if (f.Length == totalLen)
                            {
                                mylog.Debug(video_id + "ts package download finish prepare decompress file");
                                try
                                {
                                    // Decompress returns 0, 1 or 2. The zip is deleted after any
                                    // unpack attempt that returns, so a later attempt downloads
                                    // the package again unless the first TS file exists.
                                    ret = Decompress(filePath, directPath);                                
                                    if (ret == 0)
                                    {
                                        mylog.Debug(video_id + "ts package decompress success");
                                    }
                                    else
                                    {
                                        errMsg = video_id + "  ts package decompress fail: ret = " + ret;
                                        mylog.Error(errMsg);
                                    }
                                    if (File.Exists(filePath)) 
                                        File.Delete(filePath);
                                }
                                catch (Exception ex)
                                {
                                    errMsg = video_id + "  ts package decompress fail: ret = -9 ex:" + ex.Message;
                                    mylog.Error(errMsg);
                                    uploadLog(video_id, -9, errMsg);
                                    // Pause and delete take precedence over -9 here as well, and
                                    // the zip is removed either way.
                                    if (abort) ret = 1;
                                    else if (isDelete) ret = 2;
                                    else ret = -9;
                                    if (File.Exists(filePath)) File.Delete(filePath);
                                }
                               
                            }
                            else
                            {
                                errMsg = video_id + "  ts package download not completed but finish: ret = -11 LocalS/ExistS/TotalS: " + f.Length + "/" + existLen + "/" + totalLen;
                                mylog.Error(errMsg);
                                ret = -11;
                                uploadLog(video_id,ret,errMsg);
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (ex.Message.Equals("远程服务器返回错误: (416) Requested Range Not Satisfiable。")) ret = -10;
                    mylog.Error(video_id + "  ts package download fail1 :  ret = -10 ex:" + ex.Message + " stackTrace:" + ex.StackTrace);
                    fs.Close();
                  
                    // Every request failure becomes -10 unless a flag is set. On delete the
                    // partial zip is removed here too.
                    ret = -10;
                    if (abort)
                    {
                        mylog.Debug(video_id + "  pause Exception during download ts package");
                        ret = 1;
                    }
                    if (isDelete)
                    {
                        if (File.Exists(filePath)) File.Delete(filePath);
                        mylog.Debug(video_id + "  delete Exception during download ts package");
                        ret = 2;
                    }
                    return ret;
                }
            }
            catch (Exception ex)
            {
                // Reached when the local zip cannot be opened or created. fs is null when opening
                // itself failed.
                mylog.Error(video_id + "  ts package download fail2 :  ret = -10  ex:" + ex.Message + " stackTrace:" + ex.StackTrace);
                ret = -10;
                if (fs == null)
                {

                }
                else fs.Close();
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// Streams each zip entry into targetPath + entry name, creating any folders the name
        /// implies. Entries whose resolved path falls outside targetPath are skipped. A raised flag
        /// stops writing the current entry and returns 1 or 2, and any exception that occurs
        /// without a flag set returns -9.
        /// </summary>
        private int Decompress(String zipFilePath, String targetPath)
        {
            int ret = 0;
            try
            {
                if (!Directory.Exists(targetPath)) Directory.CreateDirectory(targetPath);

                byte[] buffer = new byte[4096];//创建一个4KB的缓冲区
                int size = 4096;
                ZipEntry theEntry = null;
                using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipFilePath)))
                {

                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        // Example: an entry named "../x.ts" resolves above targetPath and is
                        // skipped without error.
                        if (!IsInsideFolder(targetPath, targetPath + theEntry.Name))
                        {
                            continue;
                        }
                        if (theEntry.IsDirectory)
                        {//创建压缩文件中的文件  原压缩文件夹带的层级关系
                            if (!Directory.Exists(targetPath + theEntry.Name)) Directory.CreateDirectory(targetPath + theEntry.Name);
                        }
                        else
                        {
                            if (theEntry.Name != String.Empty)
                            {
                                if (theEntry.Name.Contains("/"))
                                {
                                    // Keeps the part of the name up to and including the last "/",
                                    // so "a/b/c.ts" needs the folder "a/b/".
                                    string filePathName = theEntry.Name.Remove(theEntry.Name.LastIndexOf("/") + 1);
                                    if (!Directory.Exists(targetPath + filePathName))
                                    {
                                        Directory.CreateDirectory(targetPath + filePathName);
                                    }
                                }
                                using (FileStream streamWriter = File.Create(targetPath + theEntry.Name))
                                {
                                    while (true)
                                    {
                                        size = s.Read(buffer, 0, buffer.Length);
                                        // Writing stops as soon as a flag is raised, and the break
                                        // also ends the read for that entry.
                                        if (size > 0 && !abort && !isDelete)
                                        {
                                            streamWriter.Write(buffer, 0, size);
                                        }
                                        else
                                        {
                                            break;
                                        }

                                    }

                                    streamWriter.Close();
                                }

                            }
                        }

                    }
                    s.Close();
                }
                if (abort) ret = 1;
                else if (isDelete) ret = 2;
                return ret;
            }
            catch 
            {
                if (abort) ret = 1;
                else if (isDelete) ret = 2;
                else ret = -9;
                return ret;
            }
        }

        /// <summary>
        /// Resolves both paths with GetFullPath and appends a trailing separator to the base, so a
        /// base of "C:\d\v" accepts "C:\d\v\x.ts" but not "C:\d\vx\y.ts". The prefix test ignores
        /// case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string fullBase = Path.GetFullPath(baseFolder);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Tries three fixed endpoints in order, each with a 10-second timeout and no proxy, and
        /// stops at the first non-empty body. The value of the last attempt is returned: the JSON
        /// text, "" for an empty body, or "NETERROR" for an exception.
        /// </summary>
        private string getVideoJson(String videoId)
        {
            String[] urls = new String[3];
            urls[0] = String.Format("https://player.tormezo.net/videojson/{0}.js", videoId);
            urls[1] = String.Format("http://player.tormezo.net/videojson/{0}.js", videoId);
            urls[2] = String.Format("https://v3.tormezo.net/videojson/{0}.js", videoId);
            String videoJson = "";
            String errMsg = "";
            mylog.Debug(videoId + "  start get videojson");

            for (int i = 0; i < 3; i++)
            {
                try
                {
                    string url = urls[i];
                    // This local variable shadows the field, so deleteVideo cannot abort a
                    // metadata request.
                    HttpWebRequest httpRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                    httpRequest.UserAgent = "tormezo_vod_pc_dotnet_sdk";
                    httpRequest.Timeout = 10000;
                    // A null proxy makes the request connect directly and ignore the system proxy
                    // settings.
                    httpRequest.Proxy = null;
                    using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                    using (StreamReader jsReader = new StreamReader(httpResponse.GetResponseStream(),Encoding.UTF8))
                    {
                        videoJson = jsReader.ReadToEnd();
                        jsReader.Close();
                        httpRequest.Abort();
                        httpResponse.Close();
                    }
                    // An empty body is reported with the endpoint appended, and the next endpoint
                    // is tried.
                    if(videoJson.Equals(""))
                    {
                        errMsg = videoId + "  get videojson error: null";
                        mylog.Error(errMsg);
                        uploadLog(videoId, -4, errMsg + "==>" + url);
                        continue;
                    }
                    break;
                }
                catch(Exception ex)
                {
                    videoJson = "NETERROR";
                    Debug.Print(ex.Message);
                    errMsg = videoId + "  get videojson error: ex:" + ex.Message;
                    mylog.Error(errMsg);
                    uploadLog(videoId, -4, errMsg);
                    if (videoJson.Equals("NETERROR")) continue;
                }
            }
            
        
            return videoJson;
        }
        /// <summary>
        /// Raises OnError, then posts the error as a signed form to a log endpoint whose path
        /// contains user_id. The signature is SHA-1 over
        /// "log=&lt;json&gt;&amp;ltype=3&amp;ptime=&lt;ms&gt;" followed by secret_key, in uppercase
        /// hex without dashes. All failures are swallowed, so reporting never changes the caller's
        /// result.
        /// </summary>
        private void uploadLog(String videoId,long errCode, string errMsg)
        {
            if (OnError != null)
            {
                OnError(videoId,errCode,errMsg,this);
            }

            string result = string.Empty;  // 返回结果
            StreamReader reader = null;
            Stream stream = null;          // 上传过程中的输入流
            HttpWebResponse response = null;
            try
            {

                string url = String.Format("http://api.tormezo.net/v2/elog/{0}/store", user_id);
                // Milliseconds since the Unix epoch, as text. The same value must appear in the
                // signed text and in the body.
                String pTime = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds).ToString();
                // JsonConvert.ToString quotes and escapes the message, giving for example
                // {"errCode":-7,"errMsg":"..."}.
                String log = String.Format("{{\"errCode\":{0},\"errMsg\":{1}}}", errCode, JsonConvert.ToString(errMsg));
                int ltype = 3;

                SHA1 sha1 = new SHA1CryptoServiceProvider();
                // The signature covers the raw JSON, while the body carries it escaped with
                // Uri.EscapeDataString.
                String signText = String.Format("log={0}&ltype={1}&ptime={2}{3}", log, ltype, pTime, secret_key);
                byte[] data = Encoding.UTF8.GetBytes(signText);
                byte[] hash = sha1.ComputeHash(data);
                // BitConverter gives uppercase pairs joined by dashes, so bytes 0A 1B become
                // "0A-1B", and the next line turns that into "0A1B".
                String sign = BitConverter.ToString(hash);

                sign = sign.Replace("-", "");


                string postData = String.Format("ptime={0}&sign={1}&log={2}&ltype={3}", pTime, sign, Uri.EscapeDataString(log), ltype);
                byte[] Content = Encoding.UTF8.GetBytes(postData);

                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.UserAgent = "tormezo_vod_pc_dotnet_sdk";
                req.Headers["Sdk-Version"] = "pc-vod-sdk-1.2.1";
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded;charset=utf8";
                // The length is the UTF-8 byte count of the body, which can differ from its
                // character count.
                req.ContentLength = Content.Length;
                req.Proxy = null;
                req.Timeout = 10000;

                stream = req.GetRequestStream();
                stream.Write(Content, 0, Content.Length);

                stream.Close();

                response = (HttpWebResponse)req.GetResponse();

                reader = new StreamReader(response.GetResponseStream());
                result = reader.ReadToEnd();
            }
            catch (Exception e)
            {
                mylog.Error("Fail to upload log: " + e.Message);
            }
            finally
            {
                if (reader != null) reader.Close();
                if (response != null) response.Close();
            }

            try
            {
                // When the request failed, result is empty, deserialising yields no object, and
                // the resulting exception is absorbed by the empty catch, so that failure is
                // logged only once above.
                JObject jo = (JObject)JsonConvert.DeserializeObject(result);
                int code = jo.Value<int>("code");
                if (!(code == 200))            // code="200"表示服务器上传成功
                {
                    mylog.Error("Fail to upload log: " + result);
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
