/*
 * Tests migration into the new folder layout and the helpers it uses, with files placed under raiz
 * from the base class. The first test runs a whole migration job through a Progresso built with
 * function 3, pumping messages until the job's error line appears. The other tests check how
 * ficheiros maps entries and folders for a company, and util's folder and file copies, including
 * the static copy counters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using InstaladorBrabetraNovo.Forms;
using Xunit;

namespace InstaladorBrabetraNovo.Tests
{
    public class MigracaoTests : Pasta
    {
        [Fact]
        public void Migrar_CopiaAEmpresaParaONovoLayoutEMostraOErroQueParaOJob()
        {
            // O pacote já baixado para outra empresa, mas a empresa antiga não tem brabetra.accde:
            // as pastas são copiadas e o job para em File.SetAttributes.
            new Main();
            // The Main constructed above fills Main's static control fields. The old company gets
            // only a LOG folder holding one file.
            string antiga = Path.Combine(raiz, "Antiga");
            Directory.CreateDirectory(antiga + @"\LOG");
            File.WriteAllText(Path.Combine(antiga + @"\LOG", "x.txt"), "log");
            // There is one entry, empresa E1, so its files are expected under BrabeTraERP\E1 of
            // the destination.
            Main._listaMigra = new List<Main.migraModel> { new Main.migraModel { empresa = "E1", path = antiga } };
            ListBox destino = new ListBox();
            destino.Items.Add(Path.Combine(raiz, "Novo"));
            File.WriteAllText(@"c:\temp\BrabeTra\brabetra.zip", "");
            try
            {
                // The dialog is never shown, so the test relies on the constructor alone to start
                // the job.
                new Progresso("brabetra.zip", "brabetra.zip", destino, 3);
                Func<string> ultima = () => Progresso._listBox.Items.Count == 0 ? "" : (string)Progresso._listBox.Items[Progresso._listBox.Items.Count - 1];
                Stopwatch tempo = Stopwatch.StartNew();
                // Gives up after 60 seconds, so the test ends even if the error line never
                // appears.
                while (!ultima().StartsWith("Ocorreu um erro: ") && tempo.Elapsed < TimeSpan.FromSeconds(60))
                {
                    // DoEvents lets this thread process messages, so Invoke calls from the job's
                    // thread onto controls created here can complete.
                    Application.DoEvents();
                    Thread.Sleep(100);
                }

                Assert.StartsWith("Ocorreu um erro: ", ultima());
                // The LOG folder was copied before the job stopped.
                Assert.True(File.Exists(Path.Combine(raiz, @"Novo\BrabeTraERP\E1\LOG", "x.txt")));
            }
            finally
            {
                File.Delete(@"c:\temp\BrabeTra\brabetra.zip");
            }
        }

        [Fact]
        public void FxFicheiros_PoeEntradasDaEmpresaSobAEmpresaEConfigNao()
        {
            var lista = ficheiros.fxFicheiros("E1");

            // XOR: each destination starts with exactly one of Config\ and E1\, never both and
            // never neither.
            Assert.All(lista, i => Assert.True(i.destino.StartsWith(@"Config\") ^ i.destino.StartsWith(@"E1\"), i.destino));
            Assert.Equal(@"E1\ANO\db.accdb", lista.Single(i => i.origem == @"ANO\db.accdb").destino);
            // Files from \SYS\API go under Config\DLL, not under the company.
            Assert.Equal(@"Config\DLL\BrabeTraAPI.dll", lista.Single(i => i.origem == @"\SYS\API\BrabeTraAPI.dll").destino);
        }

        [Fact]
        public void FxDiretorios_CriaConfigEPastasDaEmpresa()
        {
            string destino = Path.Combine(raiz, "BrabeTraERP");

            ficheiros.fxDiretorios(destino, "E1");

            Assert.True(Directory.Exists(destino + "\\Config\\DLL"));
            Assert.True(Directory.Exists(destino + "\\E1\\ANO"));
            Assert.True(Directory.Exists(destino + "\\E1\\NFe\\Cte"));
        }

        [Fact]
        public void FxCopiarPasta_CopiaAArvoreEContaCadaArquivo()
        {
            string origem = Path.Combine(raiz, "DOC");
            Directory.CreateDirectory(Path.Combine(origem, "a", "b"));
            File.WriteAllText(Path.Combine(origem, "1.txt"), "1");
            File.WriteAllText(Path.Combine(origem, "a", "2.txt"), "2");
            File.WriteAllText(Path.Combine(origem, "a", "b", "3.txt"), "3");
            string destino = Path.Combine(raiz, "E1", "DOC");
            // Both counters are static, so they are set before copying to keep values from other
            // tests out.
            util._totalCopiaPasta = util.ContarArquivosEmPasta(origem);
            util._countCopiaPasta = 0;

            Assert.True(util.fxCopiarPasta(origem, destino));

            // There are three files at three depths: the total counts files in subfolders, and the
            // counter reaches that total.
            Assert.Equal(3, util._totalCopiaPasta);
            Assert.Equal(util._totalCopiaPasta, util._countCopiaPasta);
            Assert.Equal("3", File.ReadAllText(Path.Combine(destino, "a", "b", "3.txt")));
            Assert.Equal(0, util.ContarArquivosEmPasta(Path.Combine(raiz, "NFSe")));
        }

        [Fact]
        public void FxCopiaArquivos_CriaAPastaSobrescreveEFalhaSemOrigem()
        {
            string origem = Path.Combine(raiz, "logo.jpg");
            string destino = Path.Combine(raiz, "E1", "LOG", "logo.jpg");
            File.WriteAllText(origem, "um");
            Assert.True(util.fxCopiaArquivos(origem, destino));
            File.WriteAllText(origem, "dois");

            // The second copy over an existing file succeeds and replaces its content.
            Assert.True(util.fxCopiaArquivos(origem, destino));

            Assert.Equal("dois", File.ReadAllText(destino));
            // A missing source makes File.Copy throw, which is caught and returned as false.
            Assert.False(util.fxCopiaArquivos(Path.Combine(raiz, "falta.jpg"), destino));
        }
    }
}
