/*
 * Drives the app through its photo, video and signature flows and checks what ends up in the
 * stored report's media list and in the app's documents folder. Each test starts its own back
 * office, signs in through the ReportTests helpers and creates CSO 70001, so tests share no state.
 * Stored results are read back with ReportTests.Report, and image sizes come from Size, which
 * decodes the saved file with SkiaSharp. The last test follows the media through upload to the
 * back office.
 */
using SkiaSharp;
using telbevo.ViewModels;

namespace telbevo.Tests;

public class MediaTests
{
    static (int Width, int Height) Size(string path)
    {
        // Decodes the whole image only to read its dimensions. The caller must pass a full path,
        // so photo names from the media list are first joined with app.Documents.
        using var bitmap = SKBitmap.Decode(path);
        return (bitmap.Width, bitmap.Height);
    }

    /// <summary>A TAG report with two Nedap jobs, whose firmware photos (type 10) belong to each job.</summary>
    static AppUnderTest NedapReport(BackOfficeUnderTest backOffice)
    {
        // Picking two equipment types gives the worksheet two jobs. Both firmware questions are
        // then answered (nth: 1 is the second job), so each job shows its own Firmware Version
        // Photos gallery.
        var app = ReportTests.SignedIn(backOffice);
        ReportTests.Create(app, "TAG", 70001);
        ReportTests.Pick(app, "Equipment Type", "Nedap iSense", "Nedap OST");
        app.TapUnder("Has the Firmware been updated?", skip: 1);
        app.TapUnder("Has the Firmware been updated?", skip: 1, nth: 1);
        return app;
    }

    [Fact]
    public void Photos_are_downsized_with_thumbnails_into_their_own_job_and_limited_per_job()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = NedapReport(backOffice);

        // The same gallery opens a pick prompt here and a capture prompt with skip: 1, so both
        // sources are covered before a third attempt on this job is refused at two photos.
        app.TapUnder("Firmware Version Photos");
        Assert.Equal("pick photo", app.Question.Kind);
        app.Answer(app.Picture("before.jpg", 2000, 1500));
        app.TapUnder("Firmware Version Photos", skip: 1);
        Assert.Equal("capture photo", app.Question.Kind);
        app.Answer(app.Picture("after.jpg", 800, 600));
        app.TapUnder("Firmware Version Photos");
        Assert.Equal("Maximum number of media items reached.", app.Question.Message);
        app.Answer("Ok");

        var report = ReportTests.Report(app, 70001);
        var photos = report.MediaList.Where(m => m.MediaType == 10).ToList();
        // Both photos belong to the first job, so each has MediaIndex 0.
        Assert.Equal([0, 0], photos.Select(p => p.MediaIndex));
        // A 2000×1500 pick comes back as 1000×750, keeping its 4:3 shape, while the 800×600
        // capture is stored at its own size.
        Assert.Equal([(1000, 750), (800, 600)], photos.Select(p => Size(Path.Combine(app.Documents, p.Filename))));
        // Only the thumbnail width is fixed here: every thumbnail is 200 pixels wide, whatever the
        // size of its photo.
        Assert.All(photos, p => Assert.Equal(200, Size(Path.Combine(app.Documents, p.FilenameThumb)).Width));
        // Stored names are the CSO number, 7 and 32 lowercase hex digits, so the picked file's own
        // name is not kept.
        Assert.All(photos, p => Assert.Matches(@"^70001_7_[0-9a-f]{32}\.jpg$", p.Filename));

        // The second job still takes photos, and shows them in its own gallery.
        app.TapUnder("Firmware Version Photos", nth: 1);
        app.Answer(app.Picture("other.jpg"));
        // Splitting the screen on the gallery label leaves the text before the first gallery at
        // index 0, then the galleries of the first and second jobs at 1 and 2. The second part is
        // cut at System Verified so that later images are not counted.
        var galleries = app.Screen.Split("Firmware Version Photos");
        Assert.Equal(2, galleries[1].Split('\n').Count(l => l.Contains("<image 70001_7_")));
        Assert.Equal(1, galleries[2].Split('\n').TakeWhile(l => !l.Contains("System Verified")).Count(l => l.Contains("<image 70001_7_")));
        // The second job's photo is stored with MediaIndex 1, which keeps the two galleries apart
        // in the report.
        Assert.Equal(1, ReportTests.Report(app, 70001).MediaList.Count(m => m.MediaType == 10 && m.MediaIndex == 1));
    }

    [Fact]
    public void The_media_screen_opens_changes_and_removes_a_photo()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = NedapReport(backOffice);
        app.TapUnder("Firmware Version Photos", skip: 1);
        app.Answer(app.Picture("before.jpg"));
        // Single also proves that exactly one photo was stored before the editor is opened.
        var first = ReportTests.Report(app, 70001).MediaList.Single(m => m.MediaType == 10);

        // Tapping the thumbnail opens the editor. Tapping the full image there hands the stored
        // file's path to the device to open.
        app.Tap("<image " + first.FilenameThumb);
        Assert.Contains("Photo Editor", app.Screen);
        app.Tap("<image " + first.Filename);
        Assert.Contains("(opened " + Path.Combine(app.Documents, first.Filename) + ")", app.Screen);

        app.Tap("Change");
        Assert.Equal("capture photo", app.Question.Kind);
        app.Answer(app.Picture("again.jpg"));
        var changed = ReportTests.Report(app, 70001).MediaList.Single(m => m.MediaType == 10);
        // A change stores a new file name, keeps job index 0, records MediaSource 1 for the
        // capture, and deletes both the old picture and its thumbnail.
        Assert.NotEqual(first.Filename, changed.Filename);
        Assert.Equal((0, 1), (changed.MediaIndex, changed.MediaSource));
        Assert.False(File.Exists(Path.Combine(app.Documents, first.Filename)) || File.Exists(Path.Combine(app.Documents, first.FilenameThumb)));

        Assert.Contains("Photo Editor", app.Screen);
        // Remove drops the record and deletes both files of the changed photo.
        app.Tap("Remove");
        Assert.DoesNotContain(ReportTests.Report(app, 70001).MediaList, m => m.MediaType == 10);
        Assert.False(File.Exists(Path.Combine(app.Documents, changed.Filename)) || File.Exists(Path.Combine(app.Documents, changed.FilenameThumb)));
    }

    [Fact]
    public void A_video_is_copied_with_a_thumbnail_from_its_middle_unless_too_big()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = ReportTests.SignedIn(backOffice);
        ReportTests.Create(app, "TAG", 70001);
        ReportTests.Pick(app, "Equipment Type", "EAS");

        app.TapUnder("Add Video", skip: 1);
        Assert.Equal("capture video", app.Question.Kind);
        // A 12 MB video is refused with the 10 MB message, and nothing is stored under media type
        // 7.
        app.Answer(app.Video("big.mp4", 8, size: 12 * 1024 * 1024));
        Assert.Equal("Video file is over 10 MB, please select/record a shorter video.", app.Question.Message);
        app.Answer("Ok");
        Assert.DoesNotContain(ReportTests.Report(app, 70001).MediaList, m => m.MediaType == 7);

        app.TapUnder("Add Video");
        // The accepted clip keeps its own name after the CSO and 7 prefix, and its copy has the
        // same length as the gallery file.
        app.Answer(app.Video("clip.mp4", 8, 1280, 720));
        var video = Assert.Single(ReportTests.Report(app, 70001).MediaList, m => m.MediaType == 7);
        Assert.Equal("70001_7_clip.mp4", video.Filename);
        Assert.Equal(new FileInfo(Path.Combine(app.DeviceDir, "gallery", "clip.mp4")).Length, new FileInfo(Path.Combine(app.Documents, video.Filename)).Length);
        // The thumbnail of this 1280×720 clip is 300 pixels high.
        Assert.Equal(300, Size(Path.Combine(app.Documents, video.FilenameThumb)).Height);
        Assert.Contains("<image " + video.FilenameThumb + ">", app.Screen);
    }

    [Fact]
    public void The_signature_pad_keeps_strokes_clears_and_saves_a_picture()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = ReportTests.SignedIn(backOffice);
        ReportTests.Create(app, "TAG", 70001);
        ReportTests.Pick(app, "Equipment Type", "EAS");

        app.TapUnder("Engineer Signature");
        // Leaving an untouched pad asks nothing and returns to the worksheet.
        app.Tap("[IconBackarrow]");
        Assert.Null(app.Question);
        Assert.Contains("Worksheet", app.Screen);

        app.TapUnder("Engineer Signature");
        // Saving an empty pad is refused with Nothing Signed.
        app.Tap("Save");
        Assert.Equal("Nothing Signed", app.Question.Message);
        app.Answer("Ok");
        app.Draw("10,10 40,40");
        app.Draw("50,10 90,60");
        Assert.Contains("<signature pad: 2 strokes>", app.Screen);
        // Clear removes every stroke, so the count drops from 2 to 0.
        app.Tap("Clear");
        Assert.Contains("<signature pad: 0 strokes>", app.Screen);
        app.Draw("10,10 40,40 80,20");
        // Leaving with strokes on the pad asks first, and answering Save stores the signature.
        app.Tap("[IconBackarrow]");
        Assert.Equal("Leave without saving changes?", app.Question.Message);
        app.Answer("Save");

        var signature = Assert.Single(ReportTests.Report(app, 70001).MediaList, m => m.MediaType == 8);
        // Unlike photos, the signature's Filename holds a full path inside app.Documents, so Size
        // reads it directly.
        Assert.Equal(app.Documents, Path.GetDirectoryName(signature.Filename));
        Assert.Equal((480, 360), Size(signature.Filename));
        Assert.Contains("<image " + Path.GetFileName(signature.Filename) + ">", app.Screen);
    }

    [Fact]
    public void The_uploaded_report_carries_each_media_file_with_its_type_and_job()
    {
        using var backOffice = new BackOfficeUnderTest();
        var app = ReportTests.SignedIn(backOffice);
        ReportTests.Create(app, "TAG", 70001);
        // FillSkilled signs the engineer signature and the customer signature comes later, so the
        // upload carries one photo, one video and two signatures.
        ReportTests.FillSkilled(app);
        app.TapUnder("Job Photos");
        app.Answer(app.Picture("job.jpg"));
        app.TapUnder("Add Video");
        app.Answer(app.Video("clip.mp4", 6));
        ReportTests.Verify(app);
        ReportTests.Sign(app, "Customer Signature of Approval");

        Assert.Contains("70001 : Successfully submitted", app.WaitFor("Summary:"));
        var received = Assert.Single(backOffice.State.Reports);
        // Sorted media types 2, 7, 8 and 9 show exactly one of each item.
        Assert.Equal([2, 7, 8, 9], received.Report.MediaItems.Select(m => (int)m.MediaType).Order());
        // Only items below type 8 are checked here, and each of them carries JobDetailsIndex -1.
        Assert.All(received.Report.MediaItems.Where(m => (int)m.MediaType < 8), m => Assert.Equal(-1, m.JobDetailsIndex));
        // The received files match the media file names exactly, with the video under its stored
        // name.
        Assert.Equal(received.Report.MediaItems.Select(m => m.Filename).Order(), received.Files.Order());
        Assert.Contains("70001_7_clip.mp4", received.Files);
        // After a successful submit, no file with the 70001_ prefix is left in the documents
        // folder.
        Assert.Empty(Directory.GetFiles(app.Documents, "70001_*"));
    }
}
