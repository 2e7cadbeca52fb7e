using System.IO;
using System.Linq;
using Xunit;

namespace InstaladorBrabetraNovo.Tests
{
    public class MigracaoTests : Pasta
    {
        [Fact]
        public void FxFicheiros_PoeEntradasDaEmpresaSobAEmpresaEConfigNao()
        {
            var lista = ficheiros.fxFicheiros("E1");

            Assert.All(lista, i => Assert.True(i.destino.StartsWith(@"Config\") ^ i.destino.StartsWith(@"E1\"), i.destino));
            Assert.Equal(@"E1\ANO\db.accdb", lista.Single(i => i.origem == @"ANO\db.accdb").destino);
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
            util._totalCopiaPasta = util.ContarArquivosEmPasta(origem);
            util._countCopiaPasta = 0;

            Assert.True(util.fxCopiarPasta(origem, destino));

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

            Assert.True(util.fxCopiaArquivos(origem, destino));

            Assert.Equal("dois", File.ReadAllText(destino));
            Assert.False(util.fxCopiaArquivos(Path.Combine(raiz, "falta.jpg"), destino));
        }
    }
}
