/*
 * Tests the installer's registry and process helpers; each test seeds what it needs, calls the
 * helper and asserts on the registry, the process or the details list. Every test removes the keys
 * it or the code created in a finally block, so later tests start from an empty registry. The
 * scratch folder raiz and a fresh Progresso._listBox come from the Pasta base class.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace InstaladorBrabetraNovo.Tests
{
    /// <summary>
    /// Registry steps, run against Mono's registry in the folder MONO_REGISTRY_PATH names.
    /// </summary>
    public class WindowsTests : Pasta
    {
        const string TypeLib = @"SOFTWARE\WOW6432Node\Classes\TypeLib";
        const string Guid = "{2E25075E-EDAE-4F0F-9714-2F3B1BE46BC1}";

        [Fact]
        public void RegistroDLL_FalhaSemArquivoEDeletaRemoveAChave()
        {
            // An empty GUID key is enough for VerificaRegistroBrabeTraAPI to report true; Dispose
            // only closes the handle and leaves the key in place.
            Registry.LocalMachine.CreateSubKey(TypeLib + @"\" + Guid).Dispose();
            try
            {
                // Sem a DLL nada é registrado nem removido
                Assert.False(DLL.fxBrabeTraAPIDLL(raiz));
                // The failed registration must leave the seeded key untouched.
                Assert.True(DLL.VerificaRegistroBrabeTraAPI());

                Assert.True(DLL.DeletaRegistroBrabeTraAPI());
                Assert.False(DLL.VerificaRegistroBrabeTraAPI());

                // A missing file makes RegistrarDLL return false and log "<path> não encontrada."
                // to the list that Pasta's constructor makes fresh for each test.
                Assert.False(DLL.RegistrarDLL(Path.Combine(raiz, "AccessImagine.ocx")));
                Assert.Contains(Path.Combine(raiz, "AccessImagine.ocx") + " não encontrada.", Progresso._listBox.Items.Cast<string>());
            }
            finally
            {
                // Passing false means no exception if the tree is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(TypeLib, false);
            }
        }

        [Fact]
        public void FxFluxoPermissoesOffice_AdicionaOLocalUmaVezPorVersao()
        {
            // Calling twice checks that a second run adds no duplicate trusted location.
            util.fxFluxoPermissoesOffice(raiz);
            util.fxFluxoPermissoesOffice(raiz);
            try
            {
                foreach (string versao in new[] { "12.0", "14.0", "15.0", "16.0" })
                {
                    using (RegistryKey locais = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\" + versao + @"\Access\Security\Trusted Locations"))
                    {
                        // Keeps only the subkeys whose Path value is raiz, so other locations
                        // don't count.
                        var nossos = locais.GetSubKeyNames().Select(n => locais.OpenSubKey(n)).Where(k => (string)k.GetValue("Path") == raiz).ToList();
                        Assert.Single(nossos);
                        // Comparing with int 1 passes only if AllowSubfolders was stored as a
                        // DWORD, not as the string "1".
                        Assert.Equal(1, nossos[0].GetValue("AllowSubfolders"));
                    }
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office", false);
            }
        }

        [Fact]
        public void IsProgramInstalled_EConfigurarSistemaParaBrasil()
        {
            const string chave = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\UniDANFE_is1";
            Assert.False(util.IsProgramInstalled(chave));
            Registry.LocalMachine.CreateSubKey(chave).Dispose();
            try
            {
                // An empty uninstall key with no values is enough to count as installed.
                Assert.True(util.IsProgramInstalled(chave));

                util.ConfigurarSistemaParaBrasil();
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Control Panel\International"))
                {
                    Assert.Equal("dd/MM/yyyy", key.GetValue("sShortDate"));
                    Assert.Equal(",", key.GetValue("sDecimal"));
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WOW6432Node\Microsoft", false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Control Panel\International", false);
            }
        }

        [Fact]
        public void FxFechaServico_EncerraOProcessoEAceitaNomeSemProcesso()
        {
            // Uma cópia de sleep com nome próprio, que nenhum outro programa usa
            string programa = Path.Combine(raiz, "brbtestesleep");
            // Only runs where /bin/sleep and chmod exist; the copy's unique name keeps the helper
            // from matching other processes.
            File.Copy("/bin/sleep", programa);
            Process.Start("chmod", "+x " + programa).WaitForExit();
            Process processo = Process.Start(programa, "600");
            try
            {
                Assert.True(util.fxFechaServico("brbtestesleep", "teste", false));

                // The process exiting within 10 seconds shows the previous call ended it.
                Assert.True(processo.WaitForExit(10000));
                Assert.True(util.fxFechaServico("brbtestesleep", "teste", true));
            }
            finally
            {
                // Kills the process if an assertion failed, so no 600-second sleep outlives the
                // test.
                if (!processo.HasExited) processo.Kill();
            }
        }
    }
}
