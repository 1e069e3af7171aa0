using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ABBYY.FlexiCapture;
using PlusWorkflowExport;
using ReleaseServer;
using Xunit;

// SystemLogger is static: one Export at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test gets a temp folder, the archive stand-in on a free loopback port serving
    /// archive.txt, and an Export logging into that folder, as the host creates it.
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// The trailing separator lets every path below be built by plain concatenation, e.g.
        /// folder + "storage".
        /// </summary>
        private readonly String folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
        private readonly String address;
        private readonly ArchiveServer server;
        private readonly Export export;

        public ExportTests()
        {
            Directory.CreateDirectory(folder);
            // Port 0 makes the OS pick a free port. The probe is stopped at once so the server can
            // bind that port, which leaves a short gap in which another process could take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // archive.txt is read from the test output folder, so it must be copied there. Storage
            // lies under folder, so Dispose deletes it too.
            server = new ArchiveServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "archive.txt"), folder + "storage");
            server.Start(port);
            address = "http://127.0.0.1:" + port + "/Archive";
            export = new Export(folder);
        }

        public void Dispose()
        {
            // The logger is cleared first so the next test's Export can point it at its own
            // folder. The folder is deleted last, after the server has stopped writing into it.
            export.clearLogger();
            server.Stop();
            Directory.Delete(folder, true);
        }

        private void Init()
        {
            // The class name and login must match entries in archive.txt. Temp files go to their
            // own subfolder, which the export test expects to be empty afterwards.
            export.InitExport(folder + "temp" + Path.DirectorySeparatorChar, address, "Faktury", "jan", "tajne");
        }

        [Fact]
        public void LoggerWritesIntoTheGivenFolderUntilCleared()
        {
            // The constructor alone writes this log line, before any InitExport.
            Assert.Contains("In OnStart with params", File.ReadAllText(folder + "PlusWorkfowRelease.log"));

            export.clearLogger();
            String next = folder + "next" + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(next);
            // Creating and clearing an Export on a second folder must leave a log file there,
            // which shows the cleared static logger took the new folder.
            new Export(next).clearLogger();

            Assert.True(File.Exists(next + "PlusWorkfowRelease.log"));
        }

        [Fact]
        public void CheckValueTypeFollowsTheIndexType()
        {
            // String and list values pass unchanged, integer rejects "12a", and float accepts
            // "3.5" but not the comma in "3,5". An unknown type passes its value unchanged.
            Assert.Equal("abc", export.checkValueType("abc", "string"));
            Assert.Equal("A", export.checkValueType("A", "list"));
            Assert.Null(export.checkValueType("12a", "integer"));
            Assert.Equal("3.5", export.checkValueType("3.5", "float"));
            Assert.Null(export.checkValueType("3,5", "float"));
            // Dates go through guessDate. "3.12.2026" is read day first as 3 December and
            // "2026/12/13" year first, while month 13 fails and gives null.
            Assert.Equal("2026-12-03", export.checkValueType("3.12.2026", "date"));
            Assert.Equal("2026-12-13", export.checkValueType("2026/12/13", "date"));
            Assert.Null(export.checkValueType("13.13.2026", "date"));
            Assert.Equal("x", export.checkValueType("x", "other"));
        }

        [Fact]
        public void InitExportLogsInAndLoadsTheClassIndexes()
        {
            // A wrong password fails with a message showing the address with
            // /services/ReleaseService appended. An unknown class name fails with a message of its
            // own.
            Exception login = Assert.Throws<Exception>(() => export.InitExport(folder, address, "Faktury", "jan", "zle"));
            Assert.StartsWith("Brak połączenia z systemem:" + address + "/services/ReleaseService", login.Message);
            Exception noClass = Assert.Throws<Exception>(() => export.InitExport(folder, address, "Umowy", "jan", "tajne"));
            Assert.Equal("Nie znaleziono klasy dokumentów o nazwie:Umowy", noClass.Message);

            // After a good login, the class Faktury resolves to id 1 and the index Data to id 11
            // with type date. Opis has no type, so it gets no entry in the types map.
            Init();

            Assert.Equal("1", export.plusWorkflowRSData.classId);
            Assert.Equal("11", export.plusWorkflowRSData.dicPlusWorkflowFieldsMapping["Data"]);
            Assert.Equal("date", export.plusWorkflowRSData.dicPlusWorkflowFieldsTypes["Data"]);
            Assert.False(export.plusWorkflowRSData.dicPlusWorkflowFieldsTypes.ContainsKey("Opis"));
        }

        [Fact]
        public void MappingNeedsAnIndexOfTheClass()
        {
            Init();

            // Mapping keys are field full names. An index name the class lacks is refused when the
            // mapping is added, not at export time.
            export.AddFlexiCapturePlusWorkflowMapping("Faktura\\Numer", "Numer");

            Assert.Equal("Numer", export.plusWorkflowRSData.dicFlexiPlusWorkflowFieldsMapping["Faktura\\Numer"]);
            Exception e = Assert.Throws<Exception>(() => export.AddFlexiCapturePlusWorkflowMapping("Kwota", "Kwota"));
            Assert.Equal("W systemie PlusWorkflow brak indeksu o nazwie:Kwota", e.Message);
        }

        private Document Invoice(String number, String date)
        {
            File.WriteAllText(folder + "scan.pdf", "%PDF scan");
            Document document = new Document { BatchName = "Batch" };
            // The image source is a mail attachment, and its quoted name faktura.pdf becomes the
            // stored file name, while the stored bytes come from scan.pdf.
            document.Pages.Add(new Page("IMAP://poczta/INBOX/attachment: \"faktura.pdf\"", folder + "scan.pdf"));
            Field group = new Field("Faktura", "Faktura", "", TExportFieldType.EFT_Group);
            group.Children = new Fields { new Field("Numer", "Faktura\\Numer", number), new Field("Data", "Faktura\\Data", date) };
            document.Children.Add(group);
            document.Children.Add(new Field("Opis", "Opis", "zwykły opis"));
            return document;
        }

        private void MapInvoice()
        {
            Init();
            export.AddFlexiCapturePlusWorkflowMapping("Faktura\\Numer", "Numer");
            export.AddFlexiCapturePlusWorkflowMapping("Faktura\\Data", "Data");
            export.AddFlexiCapturePlusWorkflowMapping("Opis", "Opis");
        }

        [Fact]
        public void ExportDocumentUploadsTheFileAndItsCheckedIndexes()
        {
            MapInvoice();
            // "12a" fails the check for the Numer index, so only Data and Opis reach indexes.txt,
            // with the date converted to 2026-12-13.
            Document document = Invoice("12a", "13.12.2026");

            export.ExportDocument(document, new ExportImageSavingOptions());

            Assert.True(document.Action.Succeeded, document.Action.ErrorMessage);
            Assert.Equal("%PDF scan", File.ReadAllText(folder + "storage/1/faktura.pdf"));
            // Each stored line has the form "indexId;value".
            Assert.Equal(new[] { "11;2026-12-13", "12;zwykły opis" }, File.ReadAllLines(folder + "storage/1/indexes.txt"));
            // The group field Faktura gets no entry of its own in the value map.
            Assert.False(export.plusWorkflowRSData.dicFlexiFieldsValues.ContainsKey("Faktura"));
            Assert.Empty(Directory.GetFiles(folder + "temp"));

            // A second export on the same Export gets archive id 2, one more than the folders
            // already stored, and its valid number 7 appears as "10;7".
            Document next = Invoice("7", "14.12.2026");
            export.ExportDocument(next, new ExportImageSavingOptions());

            Assert.Equal(new[] { "10;7", "11;2026-12-14", "12;zwykły opis" }, File.ReadAllLines(folder + "storage/2/indexes.txt"));
        }

        [Fact]
        public void ExportDocumentFailsWhenAMappedFieldIsEmpty()
        {
            MapInvoice();
            // A null number leaves the mapped field without a value. ExportDocument catches the
            // resulting KeyNotFoundException and reports it through the action instead of throwing
            // it.
            Document document = Invoice(null, "13.12.2026");

            export.ExportDocument(document, new ExportImageSavingOptions());

            Assert.False(document.Action.Succeeded);
            Assert.Contains("KeyNotFoundException", document.Action.ErrorMessage);
        }
    }
}
