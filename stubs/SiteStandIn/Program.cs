// Stand-in for the video sites (vimeo.com, vine.co, vk.com, www.youtube.com, youtu.be, their APIs and
// CDNs), which cannot be reached here. An HTTP and HTTPS proxy on 127.0.0.1 that answers every
// request from a folder of pages: <folder>/<host>/<path>?<query> when that file exists, else
// <folder>/<host>/<path>, else 404. HTTPS is served after CONNECT with a certificate for the asked
// host, signed by a CA made at start and written to a PEM file.
// Usage: SiteStandIn FOLDER CA_PEM_FILE; prints the port it listens on.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

string folder = args[0];
using RSA caKey = RSA.Create(2048);
CertificateRequest caRequest = new CertificateRequest("CN=SiteStandIn CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
X509Certificate2 ca = caRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30));
File.WriteAllText(args[1], ca.ExportCertificatePem());
ConcurrentDictionary<string, X509Certificate2> certificates = new ConcurrentDictionary<string, X509Certificate2>();

TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
listener.Start();
Console.WriteLine(((IPEndPoint)listener.LocalEndpoint).Port);
while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

async Task Serve(TcpClient client)
{
    using (client)
    {
        try
        {
            Stream stream = client.GetStream();
            string target = ReadRequestLine(stream)[1];
            if (target.StartsWith("http://"))
            {
                // A plain HTTP request names the whole address: http://host/path?query
                string[] parts = target.Split('/', 4);
                Answer(stream, parts[2], "/" + (parts.Length > 3 ? parts[3] : ""));
                return;
            }
            // CONNECT host:443, then one request inside TLS.
            string host = target.Split(':')[0];
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
            SslStream tls = new SslStream(stream);
            await tls.AuthenticateAsServerAsync(certificates.GetOrAdd(host, MakeCertificate));
            Answer(tls, host, ReadRequestLine(tls)[1]);
            tls.Flush();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("SiteStandIn: " + e.Message);
        }
    }
}

// Reads a request's head and returns the words of its first line.
string[] ReadRequestLine(Stream stream)
{
    StringBuilder head = new StringBuilder();
    while (!head.ToString().EndsWith("\r\n\r\n"))
    {
        int b = stream.ReadByte();
        if (b == -1)
        {
            throw new IOException("connection closed before the request's end");
        }
        head.Append((char)b);
    }
    return head.ToString().Split("\r\n")[0].Split(' ');
}

void Answer(Stream stream, string host, string pathAndQuery)
{
    string file = Path.Combine(folder, host) + pathAndQuery;
    if (!File.Exists(file))
    {
        file = file.Split('?')[0];
    }
    byte[] body = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
    string status = File.Exists(file) ? "200 OK" : "404 Not Found";
    Console.Error.WriteLine("SiteStandIn: " + status + " " + host + pathAndQuery);
    stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
    stream.Write(body);
}

X509Certificate2 MakeCertificate(string host)
{
    using RSA key = RSA.Create(2048);
    CertificateRequest request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
    names.AddDnsName(host);
    request.CertificateExtensions.Add(names.Build());
    using X509Certificate2 signed = request.Create(ca, ca.NotBefore, ca.NotAfter, RandomNumberGenerator.GetBytes(8));
    // Loaded again from PKCS#12 so that the server side of TLS can use the key.
    return X509CertificateLoader.LoadPkcs12(signed.CopyWithPrivateKey(key).Export(X509ContentType.Pfx), null);
}
