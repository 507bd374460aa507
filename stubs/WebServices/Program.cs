// Stand-in for the outside web the album browser calls, which cannot be reached here: the web shop's
// SOAP service (AWSECommerceService: ItemSearch and SimilarityLookup), the cover images it hands out,
// and the program's update page. It listens on 127.0.0.1 only and is reached as an HTTP proxy (the
// start command sets http_proxy), so the program's URLs stay as they are. Answers come from searching
// its own catalogue file; the cover images are drawn on request.
//
// Usage: WebServices.exe [port] [catalogue.xml]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

static class WebServices
{
    static XmlDocument catalogue = new XmlDocument();

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8799;
        catalogue.Load(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.xml"));
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        listener.Start();
        Console.WriteLine("Listening on 127.0.0.1:" + port);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    /// <summary>
    /// Answers the requests of one connection, which stays open between them as HTTP/1.1 has it.
    /// </summary>
    static void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            try
            {
                // ReadLine also gives an empty string at end of stream, so this loop ends only
                // when the client closes the connection. A Connection: close header is not
                // honoured, whereas HTTP/1.1 closes the connection after that answer.
                for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
                    Answer(stream, line.Split(' '));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }

    static void Answer(Stream stream, string[] requestLine)
    {
        Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
            headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
        if (headers.ContainsKey("Expect"))
            Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
        // The body is read by Content-Length alone. A body sent with chunked transfer coding,
        // which HTTP/1.1 allows, is not read as a body here.
        byte[] body = new byte[headers.ContainsKey("Content-Length") ? int.Parse(headers["Content-Length"]) : 0];
        for (int read = 0; read < body.Length; )
            read += stream.Read(body, read, body.Length - read);

        Uri uri = new Uri(requestLine[1]);
        Console.WriteLine(requestLine[0] + " " + uri);
        if (requestLine[0] == "POST" && uri.AbsolutePath == "/onca/soap")
            Respond(stream, "200 OK", "text/xml; charset=utf-8", Soap(body, uri));
        else if (uri.AbsolutePath.StartsWith("/images/"))
            Respond(stream, "200 OK", "image/png", Cover(Path.GetFileNameWithoutExtension(uri.AbsolutePath)));
        else if (uri.Host == "albumbrowser.example" && uri.AbsolutePath == "/index.html")
            Respond(stream, "200 OK", "text/html", Encoding.UTF8.GetBytes("<html><body><h1>iTunes Album Browser for Windows [" +
                catalogue.DocumentElement.GetAttribute("version") + "]</h1></body></html>"));
        else
            Respond(stream, "404 Not Found", "text/html", Encoding.UTF8.GetBytes("<html><body>HTTP 404 Not Found</body></html>"));
    }

    static string ReadLine(Stream stream)
    {
        StringBuilder line = new StringBuilder();
        for (int c = stream.ReadByte(); c != '\n' && c != -1; c = stream.ReadByte())
            if (c != '\r')
                line.Append((char)c);
        return line.ToString();
    }

    static void Write(Stream stream, byte[] bytes)
    {
        stream.Write(bytes, 0, bytes.Length);
    }

    static void Respond(Stream stream, string status, string contentType, byte[] body)
    {
        Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + contentType + "\r\nContent-Length: " + body.Length + "\r\n\r\n"));
        Write(stream, body);
    }

    /// <summary>
    /// Answers an ItemSearch or a SimilarityLookup; the answer is in the namespace of the request.
    /// </summary>
    static byte[] Soap(byte[] body, Uri uri)
    {
        XmlDocument request = new XmlDocument();
        request.LoadXml(Encoding.UTF8.GetString(body));
        XmlElement operation = (XmlElement)request.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
        XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
        ns.AddNamespace("s", operation.NamespaceURI);
        XmlNode req = operation.SelectSingleNode("s:Request", ns);
        string[] groups = req.SelectNodes("s:ResponseGroup", ns).Cast<XmlNode>().Select(n => n.InnerText).ToArray();

        IEnumerable<XmlElement> albums;
        if (operation.LocalName == "ItemSearch")
        {
            string artist = Text(req, "s:Artist", ns), title = Text(req, "s:Title", ns);
            // All matches come back in one answer, with no paging and no TotalResults or
            // TotalPages. SearchIndex, the access key and any signature go unread. The real
            // ItemSearch answers ten items per page and turns away requests without valid
            // credentials.
            albums = Albums().Where(a => (artist != "" || title != "")
                && a.GetAttribute("artist").IndexOf(artist, StringComparison.OrdinalIgnoreCase) >= 0
                && a.GetAttribute("title").IndexOf(title, StringComparison.OrdinalIgnoreCase) >= 0);
        }
        else
        {
            string[] similar = req.SelectNodes("s:ItemId", ns).Cast<XmlNode>()
                .SelectMany(id => Album(id.InnerText) == null ? new string[0] : Album(id.InnerText).GetAttribute("similar").Split(' ')).ToArray();
            albums = Albums().Where(a => similar.Contains(a.GetAttribute("asin")));
        }

        MemoryStream output = new MemoryStream();
        using (XmlWriter w = XmlWriter.Create(output, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
        {
            w.WriteStartElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
            w.WriteStartElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
            w.WriteStartElement(operation.LocalName + "Response", operation.NamespaceURI);
            w.WriteStartElement("Items");
            // The Request element is left empty, whereas the real service echoes the request there
            // with an IsValid flag and any errors.
            w.WriteElementString("Request", "");
            foreach (XmlElement album in albums)
                WriteItem(w, album, groups, uri);
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndElement();
            w.WriteEndElement();
        }
        return output.ToArray();
    }

    static void WriteItem(XmlWriter w, XmlElement album, string[] groups, Uri uri)
    {
        string asin = album.GetAttribute("asin");
        string page = "http://www.amazon" + uri.Host.Substring(uri.Host.IndexOf(".amazon") + 7) + "/dp/" + asin;
        w.WriteStartElement("Item");
        w.WriteElementString("ASIN", asin);
        w.WriteElementString("DetailPageURL", page);
        if (groups.Contains("Images") || groups.Contains("Medium"))
            foreach (string size in new[] { "Small", "Medium", "Large" })
            {
                w.WriteStartElement(size + "Image");
                // Each image carries only its URL, on the same host as the SOAP call so that this
                // server answers it. The real service also gives Height and Width and serves
                // images from a host of its own.
                w.WriteElementString("URL", "http://" + uri.Host + "/images/" + asin + "." + size[0] + ".png");
                w.WriteEndElement();
            }
        w.WriteStartElement("ItemAttributes");
        w.WriteElementString("Artist", album.GetAttribute("artist"));
        w.WriteElementString("Title", album.GetAttribute("title"));
        if (groups.Contains("Medium"))
        {
            w.WriteStartElement("ListPrice");
            w.WriteElementString("FormattedPrice", album.GetAttribute("price"));
            w.WriteEndElement();
        }
        w.WriteEndElement();
        if (groups.Contains("Medium"))
        {
            w.WriteStartElement("OfferSummary");
            w.WriteStartElement("LowestNewPrice");
            w.WriteElementString("FormattedPrice", album.GetAttribute("lowest"));
            w.WriteEndElement();
            w.WriteEndElement();
        }
        XmlElement[] reviews = album.GetElementsByTagName("review").Cast<XmlElement>().ToArray();
        if (groups.Contains("Reviews") && reviews.Length > 0)
        {
            w.WriteStartElement("CustomerReviews");
            w.WriteElementString("AverageRating", reviews.Average(r => int.Parse(r.GetAttribute("rating"))).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
            foreach (XmlElement r in reviews)
            {
                w.WriteStartElement("Review");
                w.WriteElementString("Rating", r.GetAttribute("rating"));
                w.WriteElementString("Summary", r.GetAttribute("summary"));
                w.WriteElementString("Content", r.InnerText);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }
        if (groups.Contains("Medium"))
            WriteList(w, album, "EditorialReviews", "editorial", e => { w.WriteElementString("Source", e.GetAttribute("source")); w.WriteElementString("Content", e.InnerText); });
        if (groups.Contains("Similarities") && album.GetAttribute("similar") != "")
        {
            w.WriteStartElement("SimilarProducts");
            foreach (XmlElement similar in album.GetAttribute("similar").Split(' ').Select(Album).Where(a => a != null))
            {
                w.WriteStartElement("SimilarProduct");
                w.WriteElementString("ASIN", similar.GetAttribute("asin"));
                w.WriteElementString("Title", similar.GetAttribute("title"));
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }
        XmlElement[] tracks = album.GetElementsByTagName("track").Cast<XmlElement>().ToArray();
        if (groups.Contains("Tracks") && tracks.Length > 0)
        {
            w.WriteStartElement("Tracks");
            foreach (IGrouping<string, XmlElement> disc in tracks.GroupBy(t => t.GetAttribute("disc")))
            {
                w.WriteStartElement("Disc");
                w.WriteAttributeString("Number", disc.Key);
                int number = 0;
                foreach (XmlElement t in disc)
                {
                    w.WriteStartElement("Track");
                    w.WriteAttributeString("Number", (++number).ToString());
                    w.WriteString(t.InnerText);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }
        if (groups.Contains("ListmaniaLists"))
            WriteList(w, album, "ListmaniaLists", "list", l => { w.WriteElementString("ListId", l.GetAttribute("id")); w.WriteElementString("ListName", l.GetAttribute("name")); });
        w.WriteEndElement();
    }

    static void WriteList(XmlWriter w, XmlElement album, string element, string from, Action<XmlElement> write)
    {
        XmlElement[] entries = album.GetElementsByTagName(from).Cast<XmlElement>().ToArray();
        if (entries.Length == 0)
            return;
        w.WriteStartElement(element);
        foreach (XmlElement e in entries)
        {
            w.WriteStartElement(element == "ListmaniaLists" ? "ListmaniaList" : "EditorialReview");
            write(e);
            w.WriteEndElement();
        }
        w.WriteEndElement();
    }

    static IEnumerable<XmlElement> Albums()
    {
        return catalogue.DocumentElement.GetElementsByTagName("album").Cast<XmlElement>();
    }

    static XmlElement Album(string asin)
    {
        return Albums().FirstOrDefault(a => a.GetAttribute("asin") == asin);
    }

    static string Text(XmlNode node, string path, XmlNamespaceManager ns)
    {
        XmlNode n = node.SelectSingleNode(path, ns);
        return n == null ? "" : n.InnerText;
    }

    /// <summary>
    /// A cover drawn for the album: small, medium or large, in a colour of its own, with its title.
    /// One at a time: text drawing is not safe on several threads at once.
    /// </summary>
    static byte[] Cover(string name)
    {
        lock (catalogue)
            return Draw(name);
    }

    static byte[] Draw(string name)
    {
        XmlElement album = Album(name.Substring(0, name.IndexOf('.')));
        int size = name.EndsWith("S") ? 75 : name.EndsWith("M") ? 160 : 300;
        using (Bitmap bmp = new Bitmap(size, size))
        using (Graphics g = Graphics.FromImage(bmp))
        using (Font font = new Font(FontFamily.GenericSansSerif, size / 12f))
        {
            int hash = album.GetAttribute("title").GetHashCode();
            g.Clear(Color.FromArgb(255, 64 + (hash & 127), 64 + ((hash >> 8) & 127), 64 + ((hash >> 16) & 127)));
            g.DrawString(album.GetAttribute("title"), font, Brushes.White, new RectangleF(4, 4, size - 8, size - 8));
            MemoryStream png = new MemoryStream();
            bmp.Save(png, ImageFormat.Png);
            return png.ToArray();
        }
    }
}
