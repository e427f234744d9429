/*
 * Checks that the media, config and history stores keep data across fresh instances, skip repeated
 * adds and delete only what is asked. Each test uses a new temp folder or GUID names and filters
 * results by them, because the stores also hold rows left by earlier tests and runs. The type
 * codes pair as the assertions show: 0 with videos, 1 with images, 2 with audios.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using local.media.utils;
using Newtonsoft.Json;
using SkyPush;
using ZaldeZa.DB;
using Xunit;

namespace ZaldeZa.Tests
{
    /// <summary>
    /// 存储都在真实的数据目录下，与HttpServerTests串行
    /// </summary>
    [CollectionDefinition("AppDataDir")]
    public class AppDataDirCollection
    {
    }

    [Collection("AppDataDir")]
    public class StoreTests
    {
        /// <summary>
        /// Creates the folder if needed and writes a one-character file, so the path exists on disk
        /// when it is added to a store.
        /// </summary>
        private static string NewFile(string dir, string name)
        {
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, "x");
            return path;
        }

        /// <summary>
        /// Only builds a unique path; the folder appears on the first NewFile call.
        /// </summary>
        private static string NewDir()
        {
            return Path.Combine(Path.GetTempPath(), "ZaldeZaStore" + Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public void VideoFolder_ListsOnlyVideosBelowIt()
        {
            string dir = NewDir();
            // The video sits in a subfolder, so the later assertion shows that adding a folder
            // also picks up files below it.
            string video = NewFile(Path.Combine(dir, "sub"), "a.mp4");
            NewFile(dir, "b.mp3");
            NewFile(dir, "c.jpg");
            MediaFileUtils mfu = new MediaFileUtils();

            Assert.True(mfu.AddFolder(dir, 0));
            // Adding the same folder a second time returns false.
            Assert.False(mfu.AddFolder(dir, 0));
            // The mp3 and jpg in the folder are left out, so only video extensions are listed for
            // type 0.
            Assert.Equal(new[] { video }, mfu.GetVideos().Where(f => f.StartsWith(dir)));
            Assert.DoesNotContain(mfu.GetAudios(), f => f.StartsWith(dir));
        }

        [Fact]
        public void AddFiles_ReturnsOnlyNewOnes()
        {
            string dir = NewDir();
            string x = NewFile(dir, "x.mp3"), y = NewFile(dir, "y.mp3"), z = NewFile(dir, "z.mp3");
            MediaFileUtils mfu = new MediaFileUtils();

            Assert.Equal(new[] { x, y }, mfu.AddFiles(new[] { x, y }, 2));
            // x was already stored, so only z comes back; the next line shows the stored order is
            // x, y, z with no duplicate.
            Assert.Equal(new[] { z }, mfu.AddFiles(new[] { x, z }, 2));
            Assert.Equal(new[] { x, y, z }, mfu.GetAudios().Where(f => f.StartsWith(dir)));
        }

        [Fact]
        public void ClearMedia_LeavesOtherTypes()
        {
            string dir = NewDir();
            string image = NewFile(dir, "i.png"), video = NewFile(dir, "v.mp4");
            MediaFileUtils mfu = new MediaFileUtils();
            mfu.AddFiles(new[] { image }, 1);
            mfu.AddFiles(new[] { video }, 0);

            // Clearing type 1 removes the image but keeps the video added under type 0.
            Assert.True(new MediaDB().ClearMedia(1));
            Assert.DoesNotContain(image, mfu.GetImages());
            Assert.Contains(video, mfu.GetVideos());
        }

        [Fact]
        public void DeletedFile_IsGone()
        {
            string audio = NewFile(NewDir(), "d.mp3");
            MediaFileUtils mfu = new MediaFileUtils();
            mfu.AddFiles(new[] { audio }, 2);

            new MediaDB().DeleteFile(audio);
            Assert.DoesNotContain(audio, mfu.GetAudios());
        }

        [Fact]
        public void Config_KeepsValueAcrossInstances()
        {
            string value = Guid.NewGuid().ToString();
            new Config().set("quality", value);
            Assert.Equal(value, new Config().get("quality"));
            // A fresh GUID is used as the key, so no earlier run can have set it and get returns
            // null.
            Assert.Null(new Config().get(value));
        }

        [Fact]
        public void SavedList_ComesBackAsLatestRecord()
        {
            string name = Guid.NewGuid().ToString();
            List<Episode> list = new List<Episode>
            {
                new Episode { url = "http://127.0.0.1/1", name = "1", episodename = name + "1" },
                new Episode { url = "http://127.0.0.1/2", name = "2", episodename = name + "2" }
            };
            new HistoryDB().AddRecord(name, JsonConvert.SerializeObject(list), 1);

            string latest;
            int index;
            List<Episode> episodes = new HistoryDB().GetLastestRecord(out latest, out index);
            Assert.Equal(name, latest);
            Assert.Equal(1, index);
            // Compares the three fields joined as strings, so the check does not depend on Episode
            // equality.
            Assert.Equal(list.Select(e => e.url + e.name + e.episodename), episodes.Select(e => e.url + e.name + e.episodename));
        }

        [Fact]
        public void UpdateIndexAndRemove_ChangeHistory()
        {
            string name = Guid.NewGuid().ToString();
            HistoryDB db = new HistoryDB();
            db.AddRecord(name, "[]", 0);

            int index;
            // Index starts at 0 from AddRecord; reading back 3 shows the update was stored.
            db.UpdateIndex(name, 3);
            db.getHistoryRecordByName(name, out index);
            Assert.Equal(3, index);

            db.Remove(new EpisodeMode { Name = name });
            // After removal the lookup by name returns null and the name is gone from the full
            // history list.
            Assert.Null(db.getHistoryRecordByName(name, out index));
            Assert.DoesNotContain(db.GetHistoryRecord(), m => m.Name == name);
        }

        [Fact]
        public void History_ListsEachNameOnceNewestFirst()
        {
            string a = Guid.NewGuid().ToString(), b = Guid.NewGuid().ToString();
            HistoryDB db = new HistoryDB();
            db.AddRecord(a, "[]", 0);
            db.AddRecord(b, "[]", 0);
            // Re-adding a moves it ahead of b: each name is listed once, newest first.
            db.AddRecord(a, "[]", 2);

            List<string> names = db.GetHistoryRecord().Select(m => m.Name).Where(n => n == a || n == b).ToList();
            Assert.Equal(new[] { a, b }, names);
        }
    }
}
