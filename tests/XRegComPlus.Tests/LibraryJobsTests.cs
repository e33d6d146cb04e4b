/*
 * Checks the helper libraries one behaviour at a time: registry parameters, string encryption,
 * DataTable lookups, XML edits, installer conversions, file and value utilities, and license
 * folders. It inherits JobTest only for its per-test temporary folder Dir and for the cleanup in
 * Dispose, which removes SOFTWARE\Obrefen once the registry tests leave it empty. Each fact
 * removes any file, folder or registry key it creates, so repeated runs start from the same state.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using Obrefen.CWW.CWWLib;
using RegComPlus;
using Support;
using Xunit;

namespace XRegComPlus.Tests
{
    public class LibraryJobsTests : JobTest
    {
        [Fact]
        public void ReadParamStringDeletesTheValueAndTheKeyOnceEmpty()
        {
            const string key = @"SOFTWARE\Obrefen\XRCPParams";
            ProcessParams.WriteParam(key, "a", "1");
            ProcessParams.WriteParam(key, "b", "2");
            // A read consumes the value, so a second read of the same name returns null, while the
            // key survives as long as value b remains.
            Assert.Equal("1", ProcessParams.ReadParamString(key, "a"));
            Assert.Null(ProcessParams.ReadParamString(key, "a"));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(key));
            Assert.Equal("2", ProcessParams.ReadParamString(key, "b"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(key));
            // A key that keeps a subkey cannot be deleted; the value read is returned all the same.
            ProcessParams.WriteParam(key + @"\Child", "c", "3");
            ProcessParams.WriteParam(key, "d", "4");
            Assert.Equal("4", ProcessParams.ReadParamString(key, "d"));
            Assert.Equal("3", ProcessParams.ReadParamString(key + @"\Child", "c"));
            // Deleted by hand because the child subkey kept ReadParamString from removing it.
            Registry.LocalMachine.DeleteSubKey(key);
        }

        [Fact]
        public void Crypt2DecryptsOnlyWhatItEncrypted()
        {
            string encrypted = Crypt2.encryptString("pass word");
            Assert.Equal("pass word", Crypt2.decryptString(encrypted));
            // Six characters is not a valid Base64 length, so decoding fails before any decryption
            // is tried.
            Assert.ThrowsAny<FormatException>(() => Crypt2.decryptString("secret"));
            Assert.Throws<CryptographicException>(() => Crypt2.decryptString(Convert.ToBase64String(new byte[80])));
            byte[] altered = Convert.FromBase64String(encrypted);
            // Flipping one bit of a genuine ciphertext must be rejected, not decrypted into
            // altered text.
            altered[20] ^= 1;
            Assert.Throws<CryptographicException>(() => Crypt2.decryptString(Convert.ToBase64String(altered)));
        }

        [Fact]
        public void FindByColumnQuotesTheValueAndAnswersNullWhenNothingMatches()
        {
            DataTable table = new DataTable("People");
            table.Columns.Add("Name");
            table.Columns.Add("City");
            // The apostrophe makes the lookup fail unless FindByColumn quotes the value it puts
            // into its filter.
            table.Rows.Add("O'Brien", "Cork");
            table.Rows.Add("Smith", DBNull.Value);
            Assert.Equal("Cork", Data.FindByColumn(table, "Name", "O'Brien", "City"));
            // A DBNull cell comes back as an empty string, while a missing row comes back as null.
            Assert.Equal("", Data.FindByColumn(table, "Name", "Smith", "City"));
            Assert.Null(Data.FindByColumn(table, "Name", "Jones", "City"));
            Assert.Equal("Cork", Data.FindByColumn(table, "Name", "O'Brien")["City"]);
            Assert.Null(Data.FindByColumn(table, "Name", "Jones"));
        }

        [Fact]
        public void XPathFileEditChangesOnlyTheFirstMatch()
        {
            string file = Path.Combine(Dir, "config.xml");
            File.WriteAllText(file, "<config><item>a</item><item>b</item></config>");
            // Only the first item's content is replaced by the new element; the second item keeps
            // b.
            XML.XPathFileEdit(file, "/config/item", "<x/>");
            XmlDocument edited = new XmlDocument();
            edited.Load(file);
            Assert.Equal("<config><item><x /></item><item>b</item></config>", edited.DocumentElement.OuterXml);
        }

        [Fact]
        public void InstallerHelpersConvertKnownValues()
        {
            Assert.Equal("ABCD", Installer.StripGUID("{AB-CD}"));
            // Each part fills one byte from the top: 2 × 16777216 + 1 × 65536 + 5 = 33619973, and
            // absent parts count as zero.
            Assert.Equal(33619973L, Installer.VersionToLong("2.1.5"));
            Assert.Equal(2L * 16777216, Installer.VersionToLong("2"));
            // The first three groups are reversed digit by digit (01234567 becomes 76543210), and
            // the remaining bytes have their two hex digits swapped (0123 becomes 1032).
            Assert.Equal("76543210BA98FEDC1032547698BADCFE", Installer.GUIDtoGUID("{01234567-89AB-CDEF-0123-456789ABCDEF}"));
        }

        [Fact]
        public void FileHelpersWriteReadHashAndExtract()
        {
            string file = Path.Combine(Dir, "text.txt");
            Utility.WriteFileFromString(file, "abc");
            // The file stays open for reading, so GetFileHash must open it with sharing that
            // tolerates another reader.
            using (File.OpenRead(file))
            {
                Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Utility.GetFileHash(file));
            }
            Utility.WriteFileFromString(file, "xyz");
            Assert.Equal("xyz", Utility.ReadFileIntoString(file));
            Utility.AppendStringToFile("line", file);
            // The first write is ASCII, while the appended line is UTF-16 with no byte-order mark
            // plus a newline.
            Assert.Equal(Encoding.ASCII.GetBytes("xyz").Concat(Encoding.Unicode.GetBytes("line" + Environment.NewLine)), File.ReadAllBytes(file));
            // Copying starts at the stream's current position, so only bytes 2 and 3 reach the
            // file.
            Utility.WriteIOStream(new MemoryStream(new byte[] { 1, 2, 3 }) { Position = 1 }, file);
            Assert.Equal(new byte[] { 2, 3 }, File.ReadAllBytes(file));

            string extracted = Utility.ExtractAssembly("complusplaceholder.DLL", typeof(RegComPlusLib).Assembly);
            Assert.Equal("ComPlusPlaceHolder", System.Reflection.Assembly.Load(File.ReadAllBytes(extracted)).GetName().Name);
            File.Delete(extracted);
            Assert.Null(Utility.FindResourceStream("missing.dll", typeof(RegComPlusLib).Assembly));
            Assert.Throws<NullReferenceException>(() => Utility.ExtractAssembly("missing.dll", typeof(RegComPlusLib).Assembly));
            // Removes any file the failed extraction may have left beside the library.
            File.Delete(Path.Combine(Path.GetDirectoryName(typeof(RegComPlusLib).Assembly.Location), "missing.dll"));
            // The root is the full path with the relative tail cut off; a tail that does not match
            // gives null.
            Assert.Equal(@"C:\app\", Utility.DetermineRootPath(@"C:\app\bin\x.dll", @"bin\x.dll"));
            Assert.Null(Utility.DetermineRootPath(@"C:\app\bin\x.dll", @"lib\x.dll"));
        }

        [Fact]
        public void ValueHelpersFollowTheirRules()
        {
            // With two bracketed pairs, the text of the last one is returned.
            Assert.Equal("2", Utility.Between("a[1]b[2]", "[", "]"));
            Assert.Null(Utility.Between("a1]b", "[", "]"));
            Assert.True(Utility.CompByteArray(new byte[] { 1, 2 }, new byte[] { 1, 2 }));
            Assert.False(Utility.CompByteArray(new byte[] { 1, 2 }, new byte[] { 1, 3 }));
            Assert.False(Utility.CompArray(new[] { 1, 2 }, new[] { 1, 2, 3 }));
            Assert.True(Utility.AnyTwoIntsTheSame(new[] { 1, 5 }, 1, 4));
            // True for a repeated value, as with 3 here, or for a value outside 1 to 4, as with
            // the 5 on the line above.
            Assert.True(Utility.AnyTwoIntsTheSame(new[] { 3, 1, 3 }, 1, 4));
            Assert.False(Utility.AnyTwoIntsTheSame(new[] { 1, 2, 4 }, 1, 4));
            Assert.True(Utility.IsInt32(null));
            Assert.False(Utility.IsInt32("1.5"));
            Assert.Matches(@"^\d\d:\d\d:\d\d:\d{4}$", Utility.TimeSuperLong());
            Assert.Equal("\"say 'hi'\"", Utility.XLFormatString("say \"hi\""));
            Support.Timer.Reset();
            Utility.Wait(0.05);
            // Wait takes seconds, while Diff reports milliseconds, so 0.05 seconds must show at
            // least 50.
            Assert.InRange(Support.Timer.Diff(), 50L, 5000L);
            for (int i = 0; i < 50; i++)
            {
                // With true the range shifts to include negatives, from -3 up to 2.
                Assert.InRange(Randomer.GetRandomNum(3, true), -3, 2);
                Assert.InRange(Randomer.GetRandomNum(3), 0, 2);
            }
        }

        [Fact]
        public void LicensePathIsTheStrippedGuidFolder()
        {
            string path = Obrefen.Licensing.LicensePath("{AB-CD 12}");
            string sep = Path.DirectorySeparatorChar.ToString();
            // Braces, hyphens and spaces are stripped from the GUID, and the folder is created if
            // absent.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + sep + "Obrefen" + sep + "ABCD12", path);
            Assert.True(Directory.Exists(path));
            Directory.Delete(path);
            // The Obrefen parent is removed only when no other product folder is in it.
            if (Directory.GetFileSystemEntries(Path.GetDirectoryName(path)).Length == 0)
            {
                Directory.Delete(Path.GetDirectoryName(path));
            }
        }
    }
}
