// Stand-in for the document archive's ReleaseService SOAP web service, which is not on these
// machines. It answers the calls that the ReleaseService proxy makes, from the users, document
// classes and indexes of a data file, and stores each document and its index values in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;

namespace ReleaseServer
{
    public class ArchiveServer
    {
        private static readonly XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace soapEnc = "http://schemas.xmlsoap.org/soap/encoding/";
        private static readonly XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace xsd = "http://www.w3.org/2001/XMLSchema";

        private readonly Dictionary<String, String> users = new Dictionary<String, String>();
        private readonly Dictionary<String, String> classes = new Dictionary<String, String>();
        // Each entry is { classId, indexId, name, type }, the type empty when the index has none.
        private readonly List<String[]> indexes = new List<String[]>();
        private readonly String storagePath;
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Data file lines: "user;name;password", "class;id;name", "index;classId;id;name[;type]";
        /// blank lines and lines starting with '#' are skipped.
        /// </summary>
        public ArchiveServer(String dataFile, String storagePath)
        {
            this.storagePath = storagePath;
            Directory.CreateDirectory(storagePath);
            foreach (String line in File.ReadAllLines(dataFile))
            {
                String[] parts = line.Trim().Split(';');
                if (parts[0] == "user")
                {
                    users[parts[1]] = parts[2];
                }
                else if (parts[0] == "class")
                {
                    classes[parts[1]] = parts[2];
                }
                else if (parts[0] == "index")
                {
                    indexes.Add(new String[] { parts[1], parts[2], parts[3], parts.Length > 4 ? parts[4] : "" });
                }
            }
        }

        public static void Main(String[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: ReleaseServer.exe <port> <data file> <storage folder>");
                return;
            }
            new ArchiveServer(args[1], args[2]).Start(int.Parse(args[0]));
            Console.WriteLine("ReleaseService stand-in on http://127.0.0.1:" + args[0] + "/, storing in " + args[2]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                XElement body = XDocument.Load(context.Request.InputStream).Root.Element(soap + "Body");
                XElement call = body.Elements().First();
                XElement response = new XElement(call.Name + "Response");
                Object result = Answer(call.Name.LocalName, call.Elements().Select(a => Argument(body, a)).ToArray());
                if (result != null)
                {
                    response.Add(Encode(call.Name.LocalName + "Return", result));
                }
                XDocument envelope = new XDocument(new XElement(soap + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "soap", soap), new XAttribute(XNamespace.Xmlns + "soapenc", soapEnc),
                    new XAttribute(XNamespace.Xmlns + "xsi", xsi), new XAttribute(XNamespace.Xmlns + "xsd", xsd),
                    new XElement(soap + "Body", new XAttribute(soap + "encodingStyle", soapEnc.NamespaceName), response)));
                context.Response.ContentType = "text/xml; charset=utf-8";
                envelope.Save(context.Response.OutputStream);
                context.Response.Close();
            }
        }

        /// <summary>
        /// A string argument is its text, an array one (written in place or as an href to an
        /// element of the body) the texts of its items.
        /// </summary>
        private static Object Argument(XElement body, XElement argument)
        {
            XAttribute href = argument.Attribute("href");
            if (href != null)
            {
                argument = body.Elements().First(e => "#" + (String)e.Attribute("id") == href.Value);
            }
            if (argument.Attribute(soapEnc + "arrayType") != null)
            {
                return argument.Elements().Select(e => e.Value).ToArray();
            }
            return argument.Value;
        }

        private static XElement Encode(String name, Object value)
        {
            String[] array = value as String[];
            if (array != null)
            {
                return new XElement(name, new XAttribute(xsi + "type", "soapenc:Array"),
                    new XAttribute(soapEnc + "arrayType", "xsd:string[" + array.Length + "]"),
                    array.Select(item => new XElement("item", item)));
            }
            String type = value is bool ? "xsd:boolean" : "xsd:int";
            return new XElement(name, new XAttribute(xsi + "type", type), value is bool ? ((bool)value ? "true" : "false") : value.ToString());
        }

        private Object Answer(String method, Object[] args)
        {
            switch (method)
            {
                case "LoginInSystem":
                    return users.ContainsKey((String)args[0]) && users[(String)args[0]] == (String)args[1];
                case "GetArchiveDocClass":
                    return classes.Select(c => c.Key + ";" + c.Value).ToArray();
                case "GetArchiveDocClassIndecies":
                    return indexes.Where(i => i[0] == (String)args[1]).Select(i => i[1] + ";" + i[2]).ToArray();
                case "GetIndexesMetaData":
                    return indexes.Where(i => i[3].Length > 0).Select(i => i[2] + ";" + i[3]).ToArray();
                case "SaveDocumentInArchive":
                    return SaveDocument((String)args[1], (String)args[2], Convert.FromBase64String((String)args[7]));
                case "SaveIndeciesInArchive":
                    File.AppendAllLines(Path.Combine(storagePath, (String)args[2], "indexes.txt"), (String[])args[3]);
                    return null;
            }
            throw new NotSupportedException(method);
        }

        /// <summary>
        /// Stores the bytes as &lt;storage&gt;/&lt;id&gt;/&lt;file name&gt;, the id being one more than
        /// the documents stored so far; 0 for a class the archive doesn't hold.
        /// </summary>
        private int SaveDocument(String classId, String fileName, byte[] content)
        {
            if (!classes.ContainsKey(classId))
            {
                return 0;
            }
            int id = Directory.GetDirectories(storagePath).Length + 1;
            String folder = Path.Combine(storagePath, id.ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(fileName)), content);
            return id;
        }
    }
}
