/*
 * Tests downloading and extraction against real resources. The first test uploads random bytes to
 * the SFTP server named in the application settings, then downloads them through Progresso.fxFTP
 * into c:\temp\BrabeTra. The second test builds zip files under raiz to check ZIP.fxExtrair. Both
 * tests read error lines from Progresso._listBox.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using InstaladorBrabetraNovo.Classes;
using InstaladorBrabetraNovo.Forms;
using Renci.SshNet;
using Xunit;

namespace InstaladorBrabetraNovo.Tests
{
    public class DownloadTests : Pasta
    {
        [Fact]
        public void FxFTP_BaixaDoServidorParaTempEFalhaPeloArquivoQueFalta()
        {
            // A fresh GUID name keeps runs from colliding with files left on the server.
            string arquivo = "teste-" + Guid.NewGuid().ToString("N") + ".bin";
            byte[] dados = new byte[20000];
            // A fixed seed gives the same 20000 bytes on every run.
            new Random(7).NextBytes(dados);
            using (SftpClient sftp = new SftpClient(Main._ftpBasePath, Main._ftpUser, Main._ftpPass))
            {
                sftp.Connect();
                sftp.UploadFile(new MemoryStream(dados), "SYS/" + arquivo);
                try
                {
                    Progresso progresso = new Progresso(arquivo, arquivo, new ListBox(), 0);
                    List<Progresso.ftpModel> arquivos = new List<Progresso.ftpModel>
                    {
                        new Progresso.ftpModel { caminho = "SYS/" + arquivo, arquivo = arquivo },
                        new Progresso.ftpModel { caminho = "SYS/falta.zip", arquivo = "falta.zip" }
                    };

                    // The second entry names a file that is absent from the server, so the whole
                    // call returns false.
                    Assert.False(progresso.fxFTP(arquivos, true));

                    // The first file still arrives whole, so the missing file does not stop the
                    // one listed before it.
                    Assert.Equal(dados, File.ReadAllBytes(@"c:\temp\BrabeTra\" + arquivo));
                    Assert.Contains(Progresso._listBox.Items.Cast<string>(), l => l.StartsWith("Erro ao baixar falta.zip"));
                }
                finally
                {
                    // finally removes the uploaded file and the local folder even when an
                    // assertion fails.
                    sftp.DeleteFile("SYS/" + arquivo);
                    File.Delete(@"c:\temp\BrabeTra\" + arquivo);
                    File.Delete(@"c:\temp\BrabeTra\falta.zip");
                    Directory.Delete(@"c:\temp\BrabeTra", true);
                }
            }
        }

        [Fact]
        public void FxExtrair_CriaPastasESobrescreve_EFalhaParaArquivoQueNaoEZip()
        {
            string zip = Path.Combine(raiz, "pacote.zip");
            using (ZipArchive arquivo = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // A nested entry name checks that Config\SYS is created before the file is
                // written.
                using (StreamWriter w = new StreamWriter(arquivo.CreateEntry("Config/SYS/cp.txt").Open())) w.Write("novo");
                using (StreamWriter w = new StreamWriter(arquivo.CreateEntry("brabetra.accde").Open())) w.Write("versao 2");
            }
            string destino = Path.Combine(raiz, "temp");
            Directory.CreateDirectory(destino);
            // The old file is longer than the new content, so equal text proves the file was
            // replaced whole rather than written over its start.
            File.WriteAllText(Path.Combine(destino, "brabetra.accde"), "versao 1 mais longa");

            Assert.True(ZIP.fxExtrair(zip, destino));
            Assert.Equal("novo", File.ReadAllText(Path.Combine(destino, "Config", "SYS", "cp.txt")));
            Assert.Equal("versao 2", File.ReadAllText(Path.Combine(destino, "brabetra.accde")));

            string falso = Path.Combine(raiz, "falso.zip");
            // Plain text makes ZipFile.OpenRead throw, and fxExtrair turns that into false plus a
            // details line.
            File.WriteAllText(falso, "não é zip");
            Assert.False(ZIP.fxExtrair(falso, destino));
            Assert.Contains(Progresso._listBox.Items.Cast<string>(), l => l.StartsWith("Erro ao extrair " + falso));
        }
    }
}
