/*
 * Tests run each playlist reader through PlaylistParserCreator and compare the file paths it
 * yields with WAV files written for the test. Run wires Completed and ErrorOccurred to one event,
 * starts the parser, waits up to ten seconds and tells failure from success by a flag set before
 * the event. WriteWav and NewFolder also serve the player and storage tests, which need real audio
 * files in folders of their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SolraVio.PlaylistParser;
using Xunit;

namespace SolraVio.Tests
{
    public class PlaylistParserTests
    {
        /// <summary>
        /// Writes a half-second silent 8 kHz mono 16-bit WAV file.
        /// </summary>
        internal static string WriteWav(string path)
        {
            // Creates the folder first, so paths into new subfolders such as sub/b.wav work.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            const int dataLength = 8000;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts everything after this field: 36 header bytes plus the 8000
                // data bytes.
                writer.Write(36 + dataLength);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                // Byte rate is 8000 samples a second times 2 bytes a sample, 16000; with 8000 data
                // bytes that plays 0.5 s.
                writer.Write(16000);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataLength);
                // Zero samples, which are silence in 16-bit PCM.
                writer.Write(new byte[dataLength]);
            }
            return path;
        }

        internal static string NewFolder()
        {
            // A fresh GUID folder under the temp path, so runs never share files.
            string folder = Path.Combine(Path.GetTempPath(), "solravio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs the parser and returns the paths of its tracks, or null when it raised ErrorOccurred.
        /// </summary>
        private static List<string> Run(IPlaylistParser parser)
        {
            // The flag is set before the event, so after the wait it tells which event came.
            bool failed = false;
            var done = new ManualResetEventSlim();
            parser.Completed += sender => done.Set();
            parser.ErrorOccurred += (sender, args) => { failed = true; done.Set(); };
            parser.Start();
            // Fails the test if neither event comes within ten seconds.
            Assert.True(done.Wait(10000));
            return failed ? null : parser.Tracks.Select(t => t.FilePath).ToList();
        }

        // {0}: a.wav relative to the playlist, {1}: sub/b.wav absolute, {2}: its file URI,
        // {3}: a.wav absolute. Every list also names something that is no file, to be skipped.
        // One row a reader's branch; the AIMP list is saved as UTF-16 with its byte order mark.
        [Theory]
        [InlineData(".m3u", "#EXTM3U\n#EXTINF:1,A\n{0}\nhttp://example.org/x.mp3\n{1}\n")]
        [InlineData(".M3U8", "\uFEFF{0}\r\nmissing.mp3\r\n{1}\r\n")]
        [InlineData(".pls", "[playlist]\nFile1={0}\nTitle1=A\nFile2={1}\nNumberOfEntries=2\n")]
        [InlineData(".aimppl", "#-----SUMMARY-----#\nName=x\n#-----CONTENT-----#\n-Group\n{0}|A|B\n{1}|C|D\n", true)]
        [InlineData(".xspf", "<?xml version=\"1.0\"?><playlist xmlns=\"http://xspf.org/ns/0/\"><trackList><track><location>{0}</location><title>A</title></track><track><location>{2}</location></track></trackList></playlist>")]
        [InlineData(".wpl", "<?wpl version=\"1.0\"?><smil><head><title>x</title></head><body><seq><media src=\"{0}\"/><media src=\"{1}\"/></seq></body></smil>")]
        [InlineData(".fpl", "\u0001FPL\0file://{3}\0\u0005\0title\0file://{1}\0")]
        public void ReadsThePlaylistIntoTracksOfTheFilesItNames(string extension, string content, bool utf16 = false)
        {
            string folder = NewFolder();
            string a = WriteWav(Path.Combine(folder, "a.wav"));
            string b = WriteWav(Path.Combine(folder, "sub", "b.wav"));
            string playlist = Path.Combine(folder, "list" + extension);
            // Rows flagged utf16 use Encoding.Unicode, which writes its byte order mark first; the
            // others use UTF-8 with no mark, so only the .M3U8 row, which writes its own, starts
            // with one.
            File.WriteAllText(playlist, string.Format(content, "a.wav", b, new Uri(b).AbsoluteUri, a), utf16 ? Encoding.Unicode : new UTF8Encoding(false));

            // The extension is checked exactly as the row writes it, upper case included.
            Assert.Contains(extension, PlaylistParser.PlaylistParser.SupportedPlaylistFormats.HashFormats);
            // Every row must give a then b, whichever form named them, with the entries that are
            // no file left out.
            Assert.Equal(new[] { a, b }, Run(PlaylistParserCreator.Create(playlist)));
        }

        [Fact]
        public void AnUnreadablePlaylistRaisesErrorOccurred()
        {
            string playlist = Path.Combine(NewFolder(), "broken.wpl");
            // The XML stops inside an attribute, so the reader fails instead of yielding tracks.
            File.WriteAllText(playlist, "<smil><body><media src=");

            Assert.Null(Run(PlaylistParserCreator.Create(playlist)));
        }

        [Fact]
        public void AddedAudioFilesBecomeTracksWithTheirTags()
        {
            string folder = NewFolder();
            string a = WriteWav(Path.Combine(folder, "a.wav"));

            // Audio files given directly; the missing gone.wav is dropped and a.wav is kept.
            var parser = PlaylistParserCreator.Create(new[] { a, Path.Combine(folder, "gone.wav") });

            Assert.Equal(new[] { a }, Run(parser));
            var track = parser.Tracks[0];
            // The duration is filled in after Completed, so it is polled for up to five seconds;
            // 0.5 follows from 8000 data bytes at 16000 bytes a second.
            SpinWait.SpinUntil(() => track.Duration > TimeSpan.Zero, 5000);
            Assert.Equal(0.5, track.Duration.TotalSeconds, 2);
            // The name comes from the file name without its extension.
            Assert.Equal("a", track.Name);
        }
    }
}
