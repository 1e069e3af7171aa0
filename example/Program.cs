/*
 * Reads a line-based key=value input file into settings, field-to-index mappings and documents,
 * then runs every document through its own Export. Each run calls InitExport with the settings,
 * adds each mapping in file order, calls ExportDocument and prints the outcome. Lines are handled
 * top to bottom, so a field line belongs to the latest document line above it. A failure in one
 * document's run is printed and the loop goes on, and the logger is cleared after each run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ABBYY.FlexiCapture;
using PlusWorkflowExport;

namespace Example
{
    /// <summary>
    /// Plays the capture host's part: reads one input file (see sample.txt) and, for each document
    /// in it, builds the document and runs the export step's calls as the host makes them.
    /// </summary>
    public class Program
    {
        public static void Main(String[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Example.exe <input file>");
                return;
            }
            // Page names in the input are resolved against the input file's own folder, not the
            // working directory.
            String inputFolder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            Dictionary<String, String> settings = new Dictionary<String, String>();
            List<KeyValuePair<String, String>> mappings = new List<KeyValuePair<String, String>>();
            List<Document> documents = new List<Document>();

            foreach (String line in File.ReadAllLines(args[0]))
            {
                int equals = line.IndexOf('=');
                // Comment lines and lines without '=' are skipped, which also covers blank lines.
                if (line.StartsWith("#") || equals < 0)
                {
                    continue;
                }
                String key = line.Substring(0, equals);
                String value = line.Substring(equals + 1);
                if (key == "document")
                {
                    // The whole value of a document line, e.g. "a.pdf,b.pdf", becomes the batch
                    // name, and each comma-separated name becomes one page.
                    Document document = new Document { BatchName = value };
                    foreach (String page in value.Split(','))
                    {
                        String file = Path.Combine(inputFolder, page);
                        // The same path serves as both the page's image source and its image file.
                        document.Pages.Add(new Page(file, file));
                    }
                    documents.Add(document);
                }
                else if (key == "map" || key == "field")
                {
                    // Only the first '=' splits the pair, so "map=Faktura\Numer=Numer" gives the
                    // key "Faktura\Numer" and the value "Numer". A value with no '=' leaves pair
                    // one entry long, and pair[1] then throws.
                    String[] pair = value.Split(new[] { '=' }, 2);
                    if (key == "map")
                    {
                        mappings.Add(new KeyValuePair<String, String>(pair[0], pair[1]));
                    }
                    else
                    {
                        // A field line that comes before any document line makes Last throw
                        // InvalidOperationException.
                        AddField(documents.Last(), pair[0], pair[1]);
                    }
                }
                else
                {
                    // Any other key is a setting, and a repeated key keeps its last value.
                    settings[key] = value;
                }
            }

            // The log setting is read outside the per-document try, so a missing log key stops the
            // program. A missing temp, address, class, user or password key is instead caught and
            // printed for each document.
            Directory.CreateDirectory(settings["log"]);
            foreach (Document document in documents)
            {
                // Because each document gets a fresh Export, InitExport logs in and loads the
                // class again every time.
                Export export = new Export(settings["log"]);
                try
                {
                    export.InitExport(settings["temp"], settings["address"], settings["class"], settings["user"], settings["password"]);
                    foreach (KeyValuePair<String, String> mapping in mappings)
                    {
                        export.AddFlexiCapturePlusWorkflowMapping(mapping.Key, mapping.Value);
                    }
                    export.ExportDocument(document, new ExportImageSavingOptions());
                    Console.WriteLine(document.BatchName + ": " + (document.Action.Succeeded ? "Succeeded" : document.Action.ErrorMessage));
                }
                catch (Exception e)
                {
                    Console.WriteLine(document.BatchName + ": " + e.Message);
                }
                finally
                {
                    // Clearing in finally lets the next Export log into its folder even after a
                    // failure, as the tests show with their second folder.
                    export.clearLogger();
                }
            }
        }

        /// <summary>
        /// A full name "Group\Name" goes into the group field named by its first part.
        /// </summary>
        private static void AddField(Document document, String fullName, String text)
        {
            // Only the first backslash splits, so "A\B\C" becomes field "B\C" inside group "A" and
            // groups nest one level deep.
            int slash = fullName.IndexOf('\\');
            if (slash < 0)
            {
                document.Children.Add(new Field(fullName, fullName, text));
                return;
            }
            String groupName = fullName.Substring(0, slash);
            // The group is looked up by full name among the top-level fields, so all fields of one
            // group share one group field.
            IField group = document.Children.FirstOrDefault(field => field.FullName == groupName);
            if (group == null)
            {
                // A new group gets an empty Fields list so that the cast below can add to it.
                group = new Field(groupName, groupName, "", TExportFieldType.EFT_Group) { Children = new Fields() };
                document.Children.Add(group);
            }
            ((Fields)group.Children).Add(new Field(fullName.Substring(slash + 1), fullName, text));
        }
    }
}
