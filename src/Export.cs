/*
 * Sends documents captured in ABBYY FlexiCapture to the PlusWorkflow archive through its
 * ReleaseService web service. Constructing Export starts the logger. InitExport then logs in,
 * resolves the document class id and loads the archive's index ids and types.
 * AddFlexiCapturePlusWorkflowMapping registers field-to-index pairs, and ExportDocument is called
 * once per document. All of these share one plusWorkflowRSData instance, so the order matters:
 * mappings can only be added after InitExport has filled the index map. ExportDocument saves the
 * images to the temp folder, uploads the file and then its index values, deletes the file and
 * records the outcome on the document's Action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

using ABBYY.FlexiCapture;

namespace PlusWorkflowExport
{
    public class Export
    {
        /// <summary>
        /// Image format for the saving options; null or empty falls back to pdf-s in exportImages.
        /// It is public, so it can be changed between documents and applies from the next export
        /// on.
        /// </summary>
        public String save_type = "";

        /// <summary>
        /// Shared state: connection settings, class id and the dictionaries filled by InitExport,
        /// the mapping method and exportFields.
        /// </summary>
        public PlusWorkflowRSData plusWorkflowRSData;
        /// <summary>
        /// Its Url is pointed at the configured server only in InitExport, so InitExport must run
        /// before ExportDocument.
        /// </summary>
        private PlusWorkflowWebService.ReleaseService plusWorkflowReleaseService; 

        /// <summary>
        /// Prefixes of ImageSource values that mark pages taken from mail; only the keys are used,
        /// matched case-insensitively in GetSourceFilename.
        /// </summary>
        private Dictionary<string, int> mailProtocols = new Dictionary<string, int>() { { "imap", 1 }, { "pop", 2 }, { "mapi", 3 } };

        /// <summary>
        /// Starts the logger in its default folder; the logger ignores init calls once it is
        /// running, so only the first Export created picks the log location.
        /// </summary>
        public Export()
        {
            SystemLogger.InitSystemLogger();
            SystemLogger.logInfo("In OnStart: 2.0.0.19");

            //import web services
            plusWorkflowReleaseService = new PlusWorkflowWebService.ReleaseService();
            plusWorkflowRSData = new PlusWorkflowRSData();

        }

        /// <summary>
        /// Same as the parameterless constructor, but the logger is asked to use logPath and falls
        /// back to other folders if that one is not writable.
        /// </summary>
        public Export(String logPath)
        {
            SystemLogger.InitSystemLogger(logPath);
            SystemLogger.logInfo("In OnStart with params: 2.0.0.19");

            //import web services
            plusWorkflowReleaseService = new PlusWorkflowWebService.ReleaseService();
            plusWorkflowRSData = new PlusWorkflowRSData();

        }

        /// <summary>
        /// Must run once before any export. Login and class lookup failures throw to the caller;
        /// failures while loading index types are only logged, which leaves those indexes untyped
        /// so their values later pass through unchanged.
        /// </summary>
        public void InitExport(string sTempPath, string wsdl, string className, string username, string password)
        {

            Boolean classFound = false;

            plusWorkflowRSData.wsdl = wsdl;
            plusWorkflowRSData.className = className;

            plusWorkflowRSData.tempPath = sTempPath;

            plusWorkflowRSData.userName = username;
            plusWorkflowRSData.password = password;

            SystemLogger.logInfo("wsdl="+plusWorkflowRSData.wsdl);

            SystemLogger.logInfo("className=" + plusWorkflowRSData.className);

            if (!wsdl.EndsWith("/"))
            {
                wsdl = wsdl + "/";
            }
            SystemLogger.logInfo("OK1");
            plusWorkflowReleaseService.Url = wsdl + "services/ReleaseService";
            SystemLogger.logInfo("OK2:" + plusWorkflowReleaseService.Url);

            //log into system
            try
            {
                // Both a false result and any exception from this call end in the catch below, so
                // the caller gets a single message carrying the URL and the inner cause.
                bool loggedIn = plusWorkflowReleaseService.LoginInSystem(username, password);
                SystemLogger.logInfo("OK3");
                if(!loggedIn)
                    throw new Exception("Błąd logowania do systemu PlusWorkflow");
            }catch(Exception e)
            {
                throw new Exception("Brak połączenia z systemem:" + plusWorkflowReleaseService.Url+",przycznya:"+e.Message);
            }

            //get docclassid
            String[] docclassArray = plusWorkflowReleaseService.GetArchiveDocClass(username);


            // Each entry is split on ';' with field 0 as the class id and field 1 as the name; the
            // first exact, case-sensitive name match wins and ends the search.
            foreach (String docclassString in docclassArray)
            {

                String[] docclassDef = docclassString.Split(';');
                if (docclassDef[1].CompareTo(className) == 0)
                {
                    classFound = true;
                    plusWorkflowRSData.classId = docclassDef[0];
                    break;
                }
            }

            if (!classFound)
            {
                throw new Exception("Nie znaleziono klasy dokumentów o nazwie:" + className);
            }

            String[] indexArray = plusWorkflowReleaseService.GetArchiveDocClassIndecies(username, plusWorkflowRSData.classId);

            // Each entry is 'id;name' and the map is keyed by name; a repeated name makes
            // Dictionary.Add throw ArgumentException, which aborts InitExport.
            foreach (String index in indexArray)
            {
                SystemLogger.logInfo("IndexDefinition:" + index);
                String[] indexDef = index.Split(';');

                SystemLogger.logInfo("Adding PlusWorkflow Index mapping:" + indexDef[1] + "->" + indexDef[0]);
                plusWorkflowRSData.dicPlusWorkflowFieldsMapping.Add(indexDef[1], indexDef[0]);
            }


            try
            {
                String[] indexMetadata = plusWorkflowReleaseService.GetIndexesMetaData();

                foreach (String index in indexMetadata)
                {

                    // Entries look like 'name;type' or 'name;type:extra'; the type is the text
                    // before the first ':'. For example 'Amount;float:2' yields float and
                    // 'Title;string' yields string.
                    String[] indexValues = index.Split(';');

                    String[] indexValueDef = indexValues[1].Split(':');
                    String typeValue = "string";

                    if (indexValueDef.Length == 1)
                    {
                        typeValue = indexValues[1]; //string or integer
                    }
                    else
                    {
                        typeValue = indexValueDef[0];
                    }

                    SystemLogger.logInfo("name:" + indexValues[0] + ",type:" + typeValue);

                    // Only indexes of the chosen class receive a type; the rest are logged and
                    // skipped.
                    if (plusWorkflowRSData.dicPlusWorkflowFieldsMapping.ContainsKey(indexValues[0]))
                    {
                        SystemLogger.logInfo("doccclassid:" + className + " contains index:" + indexValues[0] + " with type:" + typeValue);
                        plusWorkflowRSData.dicPlusWorkflowFieldsTypes.Add(indexValues[0], typeValue);
                    }

                    // Extra fields beyond name and type are only logged; nothing from them is
                    // stored.
                    if (indexValues.Length > 2)
                    {
                        SystemLogger.logInfo("checking other docclasses");
                        foreach (String s in indexValues)
                        {
                            SystemLogger.logInfo("doccclassid:" + s);
                        }
                    }
                }
            } catch (Exception e)
            {
                // Swallowed so exports can still run without type information; checkValueType is
                // then skipped for indexes that got no type.
                SystemLogger.logError("Error:" + e.Message);
                SystemLogger.logError("Stack:" + e.StackTrace);
            }

        }

        /// <summary>
        /// Links a FlexiCapture field full name to an archive index name. The index must be known
        /// from InitExport or this throws; adding the same fcName twice throws from Dictionary.Add,
        /// while several fields may map to one index.
        /// </summary>
        public void AddFlexiCapturePlusWorkflowMapping(String fcName, String pwName)
        {

            if(plusWorkflowRSData.dicPlusWorkflowFieldsMapping.ContainsKey(pwName))
            {
                plusWorkflowRSData.dicFlexiPlusWorkflowFieldsMapping.Add(fcName, pwName);
                SystemLogger.logInfo("Add entry for dicFlexiPlusWorkflowFieldsMapping:" + fcName + "," + pwName);
            }else
            {
                throw new Exception("W systemie PlusWorkflow brak indeksu o nazwie:" + pwName);
            }

        }


        /// <summary>
        /// Never throws to the caller: any failure is logged and written to docRef.Action as a
        /// failed result with the full exception text. The archive save comes before the index
        /// upload, so a failure after it leaves a stored document without indexes.
        /// </summary>
        public void ExportDocument(IDocument docRef, IExportImageSavingOptions options)
        {
            try
            {
                String exportFolder = createExportFolder(docRef.BatchName);
                String fileName = exportImages(docRef, options, exportFolder);

                // Field values must be collected afresh for each document before the index loop
                // below, which looks each mapped field up by full name and throws if it was empty
                // or absent.
                plusWorkflowRSData.dicFlexiFieldsValues.Clear();
                exportFields(docRef.Children);
                SystemLogger.logInfo("document exported to:" + fileName);

                // The size sent to the archive is the length of the file just written by SaveAs.
                FileInfo info = new FileInfo(fileName);

                long byteSize = info.Length;
                SystemLogger.logInfo("document length:" + byteSize);

                int documentId = plusWorkflowReleaseService.SaveDocumentInArchive(plusWorkflowRSData.userName,
                                                                                  plusWorkflowRSData.classId, 
                                                                                  fileName,
                                                                                  byteSize.ToString(),
                                                                                  docRef.Pages.Count.ToString(),
                                                                                  "",
                                                                                  "",
                                                                                  File.ReadAllBytes(fileName));

                // A non-positive id is treated as a failed save.
                if (documentId <= 0)
                {
                    throw new Exception("Bład dodawania dokumentu do archiwum");
                }


                // Logged only; this length is not sent anywhere.
                long byteLength = File.ReadAllBytes(fileName).Length;
                SystemLogger.logInfo("byte length:" + byteLength);

                List<String> indecies = new List<String>();

                // Builds one 'indexId;value' string per mapping, so index id 7 with value 12 gives
                // '7;12'. Values that fail their type check and values that end up empty are
                // skipped, so only non-empty, valid values reach the archive.
                foreach (KeyValuePair<String, String> entry in plusWorkflowRSData.dicFlexiPlusWorkflowFieldsMapping)
                {
                    SystemLogger.logInfo("entry.Key:" + entry.Key);
                    SystemLogger.logInfo("entry.Value:" + entry.Value);
                    String indexId = plusWorkflowRSData.dicPlusWorkflowFieldsMapping[entry.Value];
                    SystemLogger.logInfo("Get value for entry:" + entry.Key);
                    String value = plusWorkflowRSData.dicFlexiFieldsValues[entry.Key];

                    SystemLogger.logInfo("indexId:" + indexId);
                    SystemLogger.logInfo("value:" + value);

                    String finalValue = value;
                    // Indexes without a known type keep the field's raw text.
                    if (plusWorkflowRSData.dicPlusWorkflowFieldsTypes.ContainsKey(entry.Value))
                    {
                        finalValue = checkValueType(value, plusWorkflowRSData.dicPlusWorkflowFieldsTypes[entry.Value]);
                    }
                    else
                    {
                        SystemLogger.logInfo("Index :" + entry.Key + " has define type. Value isn't changed:" + value);
                    }

                    if (finalValue == null)
                    {
                        SystemLogger.logInfo("Index :" + entry.Key + " has inncorect value" + value);
                        continue;
                    }

                    if (finalValue.Length > 0)
                    {
                        indecies.Add(indexId + ";" + finalValue);
                    }
                    else
                    {
                        SystemLogger.logInfo("empty value:" + finalValue);
                    }
                }

                // Copies the list into the array the service expects, keeping the mapping
                // dictionary's enumeration order.
                String[] indeciesFinal = new String[indecies.Count];

                int counter = 0;
                foreach (String index in indecies)
                {
                    indeciesFinal[counter++] = index;
                }

                plusWorkflowReleaseService.SaveIndeciesInArchive(plusWorkflowRSData.userName,
                                                                 plusWorkflowRSData.classId,
                                                                 documentId.ToString(),
                                                                 indeciesFinal);




                // The temp file is removed only on success; after a failure it stays in the export
                // folder.
                File.Delete(fileName);

                docRef.Action.Succeeded = true;
                SystemLogger.logInfo("Export finnished succesfully");
            }
            catch (Exception e)
            {
                SystemLogger.logError("Error:" + e.Message);
                SystemLogger.logError("ErrorStack:" + e.StackTrace);
                docRef.Action.Succeeded = false;
                docRef.Action.ErrorMessage = e.ToString();
            }
        }

        /// <summary>
        /// Every batch goes to the temp path from InitExport; batchName is not used. File names are
        /// built by plain concatenation, so tempPath needs a trailing separator.
        /// </summary>
        private string createExportFolder(String batchName)
        {
            String exportFolder = plusWorkflowRSData.tempPath;

            if (!Directory.Exists(exportFolder))
            {
                Directory.CreateDirectory(exportFolder);
            }

            return exportFolder;
        }

        /// <summary>
        /// Names the saved file from the first page only, since the loop always ends on its first
        /// pass. With no pages the result is 'brak'; otherwise the page's image source path gives
        /// the name.
        /// </summary>
        private string GetSourceFilename(IDocument docRef)
        {
            String filename = "brak";
            SystemLogger.logInfo("docRef.Pages count:" + docRef.Pages.Count);
            for(int i=0; i< docRef.Pages.Count; i++) {
                bool shouldBreak = false;
                SystemLogger.logInfo("ImageSource:" + docRef.Pages[i].ImageSource);

                foreach (KeyValuePair<string, int> kvp in mailProtocols)
                {
                    // ignoreCase is true, so 'IMAP' and 'imap' prefixes both match.
                    if (docRef.Pages[i].ImageSource.StartsWith(kvp.Key, true, new System.Globalization.CultureInfo("en-US")))
                    {
                        SystemLogger.logInfo("email protocol:" + kvp.Key);
                        // For mail sources the text after 'attachment:' is taken, skipping one
                        // more character, then its first and last characters are trimmed before
                        // the file name is extracted.
                        int attachmentIndex = docRef.Pages[i].ImageSource.IndexOf("attachment:");
                        String f = docRef.Pages[i].ImageSource.Substring(attachmentIndex + "attachment:".Length + 1);
                        SystemLogger.logInfo("email fileName:" + f);
                        f = f.Substring(1, f.Length - 2);
                        filename = Path.GetFileName(f);
                        shouldBreak = true;
                    }
                }
                if (shouldBreak)
                    break;
                filename = Path.GetFileName(docRef.Pages[i].ImageSource);
                break;
            }
            return filename;
        }

        /// <summary>
        /// Forces black-and-white 300 dpi output in the requested format and saves the whole
        /// document in the export folder under the name from GetSourceFilename, replacing any
        /// existing file.
        /// </summary>
        private string exportImages(IDocument docRef, IExportImageSavingOptions imageOptions, String exportFolder)
        {
            SystemLogger.logInfo("save_type:"+save_type);
            if(save_type!=null && save_type.Length>0)
                imageOptions.Format = save_type;
            else
                imageOptions.Format = "pdf-s";
            imageOptions.ColorType = "BlackAndWhite";
            imageOptions.Resolution = 300;

            String newFileName = GetSourceFilename(docRef);

            SystemLogger.logInfo("newFileName:" + newFileName);
            // This value is only logged; the name actually used is set two lines below.
            String fileName = docRef.BatchName;
            SystemLogger.logInfo("fileName:" + fileName);
            fileName = exportFolder + newFileName;

            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }catch(Exception e)
            {
                SystemLogger.logError("ERROR during checking and deleting file:" + e.Message);
                SystemLogger.logError("StackTrace:" + e.StackTrace);
                // When the old file cannot be deleted, the name batchName_N.pdf is used instead,
                // with N from 1 to 9998; the extension is .pdf whatever format was chosen.
                Random random = new Random();
                int randomNumber = random.Next(1, 9999);
                fileName = docRef.BatchName + "_" + randomNumber;
                fileName = exportFolder + fileName + ".pdf";
                SystemLogger.logInfo("Create new fileName:" + fileName);
            }

            // The returned path is what ExportDocument reads, uploads and deletes.
            docRef.SaveAs(fileName, imageOptions);

            return fileName;
        }

        /// <summary>
        /// Walks fields depth-first, so the first field with a given full name keeps its text and
        /// later duplicates are ignored by exportField.
        /// </summary>
        private void exportFields(IFields fields)
        {
            foreach (IField field in fields)
            {
                exportField(field);
            }
        }

        /// <summary>
        /// Reading Value can throw for some fields; such fields count as empty instead of aborting
        /// the walk.
        /// </summary>
        private bool IsNullFieldValue(IField field) {
            try
            {
                return field.Value == null;
            }
            catch (Exception)
            {
                return true;
            }
        }

        private void exportField(IField field)
        {

            if (IsNullFieldValue(field))
            {
                SystemLogger.logInfo(field.FullName + " jest puste.");
            }
            else
            {
                SystemLogger.logInfo("Probuje dodac:" + field.FullName + ",rowna sie " + field.Text + ",field.Type:" + field.Type);

                // Group fields are not stored under their own name, but their children are still
                // visited below.
                if (field.Type.ToString().CompareTo("EFT_Group") != 0)
                {
                    if (!plusWorkflowRSData.dicFlexiFieldsValues.ContainsKey(field.FullName))
                    {
                        plusWorkflowRSData.dicFlexiFieldsValues.Add(field.FullName, field.Text);
                        SystemLogger.logInfo(field.Name + " rowna sie " + field.Text);
                    }else
                    {
                        SystemLogger.logInfo(field.FullName + " juz istnialo w mapie: " + field.Text);
                    }

                }else
                {
                    SystemLogger.logInfo("Grupa indeksów o nazwie" + field.FullName + " nie zostaje dodana.");
                }
            }

            // Children take precedence; Items are walked only when Children is null. Empty fields
            // are still descended into.
            if (field.Children != null)
                exportFields(field.Children);
            else if (field.Items != null)
                exportFields(field.Items);
        }


        /// <summary>
        /// Returns the value, or null when it fails to parse for its index type. string, list and
        /// unknown types pass through; integer must fit Int32, so '42' passes and '4.2' fails;
        /// float uses the invariant culture, so '3.5' passes and '3,5' fails. Only dates are
        /// rewritten, via guessDate.
        /// </summary>
        public String checkValueType(String value, String type)
        {
            try {
                if (type.CompareTo("string") == 0
                    || type.CompareTo("list")==0)
                {
                    return value;
                }

                if (type.CompareTo("integer") == 0)
                {
                    Convert.ToInt32(value);
                    return value;
                }


                if (type.CompareTo("date") == 0)
                {
                    value = plusWorkflowRSData.guessDate(value);
                    return value;
                }

                if (type.CompareTo("float") == 0)
                {
                    double.Parse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                    return value;
                }
                return value;
            }
            catch (Exception)
            {
                SystemLogger.logError("Error parsing value:" + value + " with type:" + type);
                return null;
            }
            }

        /// <summary>
        /// Closes the shared log file; a later Export constructor opens it again.
        /// </summary>
        public void clearLogger()
        {
            SystemLogger.clearLogger();
        }
    }
}
