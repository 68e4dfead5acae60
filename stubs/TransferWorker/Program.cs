// Stand-in for the e-archiving worker that a deployment's Binaries folder holds; the real one uploads
// to the cloud, which can't be had here. This one uploads into a local folder that stands for the
// cloud, named by the Cloud attribute of the startup file (<BackupTransferStartup Cloud="..." />; an
// optional ChunkDelay, in milliseconds, slows each 64 KiB chunk as a slow link would). It prints
// "<transferred> <total>" after each chunk, exits with 0 when the backup is there, and otherwise says
// why on its error output and exits with 1. A backup already in the cloud is kept unless override is true.
// Usage: BackupTransferWorker.exe <startup file> <backup file> <override: True|False> [<endpoints file>]
using System;
using System.IO;
using System.Threading;
using System.Xml.Linq;

internal static class Program
{
    private static int Main(string[] args)
    {
        try
        {
            XElement startup = XElement.Load(args[0]);
            string cloud = (string)startup.Attribute("Cloud");
            int chunkDelay = (int?)startup.Attribute("ChunkDelay") ?? 0;
            string target = Path.Combine(cloud, Path.GetFileName(args[1]));

            if (File.Exists(target) && !bool.Parse(args[2]))
            {
                Console.Error.WriteLine($"Plik {Path.GetFileName(args[1])} jest już w chmurze.");
                return 1;
            }

            Directory.CreateDirectory(cloud);

            using (FileStream source = File.OpenRead(args[1]))
            using (FileStream upload = File.Create(target + ".part"))
            {
                byte[] buffer = new byte[64 * 1024];
                int read;

                Console.WriteLine($"0 {source.Length}");

                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    upload.Write(buffer, 0, read);
                    Thread.Sleep(chunkDelay);
                    Console.WriteLine($"{source.Position} {source.Length}");
                }
            }

            File.Delete(target);
            File.Move(target + ".part", target);

            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }
}
