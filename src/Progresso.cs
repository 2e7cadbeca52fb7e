/*
 * Shows a small progress window that, once constructed, runs one of five jobs on a
 * BackgroundWorker, chosen by the funcao byte. Job 1 updates existing installations, 2 does a
 * fresh install, 3 migrates the companies in Main._listaMigra, 4 fetches and launches a separate
 * API installer, and 5 installs a database engine package. Each job first tries fxFTP, which pulls
 * files over SFTP into the shared staging folder c:\temp\BrabeTra, and falls back to DownloadEXE
 * over HTTPS when that fails. Label and bar updates go through fxLabel, the ProgressChanged
 * handler or Invoke, because the job body runs off the UI thread. Constructor arguments live in
 * static fields, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Renci.SshNet;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Diagnostics;
using InstaladorBrabetraNovo.Classes;
using Microsoft.Win32;
using static InstaladorBrabetraNovo.Forms.Main;
using InstaladorBrabetraNovo.Forms;
using System.Drawing;
using System.Net;

namespace InstaladorBrabetraNovo
{
    public class Progresso : Form
    {
        /// <summary>
        /// Stores the destination list and job code, then starts the worker at once, so the work
        /// begins even before the form is shown. Items in destino are read as folder paths: job 1
        /// walks all of them, while jobs 2 and 3 use only Items[0].
        /// </summary>
        public Progresso(string arquivo, string nome, ListBox destino, byte funcao, string origem = "", string empresa = "")
        {
            // Must run first: it creates lblBaixando, listBox1 and backgroundWorker1, which the
            // following lines copy into static fields or start.
            InitializeComponent();
            // The list of registered DLL names is held in a static field, so fxRegistraDLL skips
            // file names already registered during this run; job 3 clears it again before
            // migrating.
            _registrouDLL = new List<string>();
            _lblBaixando = lblBaixando;
            _listBox = listBox1;
            _funcao = funcao;
            _arquivo = arquivo;
            _destino = destino;
            _nome = nome;
            // Needed because fxFTP calls ReportProgress, which throws InvalidOperationException on
            // a worker that does not report progress.
            backgroundWorker1.WorkerReportsProgress = true;
            // RunWorkerAsync throws if the worker is already running; the check keeps the
            // constructor from starting it twice.
            if (!backgroundWorker1.IsBusy)
            {
                backgroundWorker1.RunWorkerAsync();
            }
            fxAux();
        }
        private async Task fxAux()
        {
            await Task.Delay(500);
        }
        /// <summary>
        /// Static like the fields below, so all Progresso instances share them; fxFTP overwrites
        /// _nome with the file it is fetching, which is what the ProgressChanged label then shows.
        /// </summary>
        private static string _arquivo;
        private static string _nome;
        private static ListBox _destino;
        /// <summary>
        /// Selects the branch in DoWork: values 1 to 5 each run one job, and any other value does
        /// nothing.
        /// </summary>
        private static byte _funcao;
        /// <summary>
        /// Public static handles to this form's label and log list, set in the constructor so other
        /// classes can reach them without a form reference.
        /// </summary>
        public static Label _lblBaixando;
        public static ListBox _listBox;
        public static List<string> _registrouDLL;
        /// <summary>
        /// Runs on the worker thread. The DoWork handler in InitializeComponent blocks on this task
        /// with GetAwaiter().GetResult(), so the worker stays busy until the whole job, awaited
        /// downloads included, has finished. Any exception thrown here reaches RunWorkerCompleted
        /// as e.Error and is logged there. A return in any branch ends the job with no further
        /// cleanup.
        /// </summary>
        private async Task backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Download e extração de arquivos de atualização
            if (_funcao == 1)
            {
                // Job 1: refreshes the API DLL once, in the first destination whose path contains
                // BrabeTraERP, and copies the new brabetra.accde into every listed folder.
                fxLabel("Baixando arquivos, aguarde...");
                util.fxLista("Conectando ao FTP " + _ftpBasePath);

                // Both files are saved in c:\temp\BrabeTra under their arquivo name; fxFTP reports
                // byte progress for them because ignoraProgress defaults to false.
                List<ftpModel> arquivos = new List<ftpModel>
                    { 
                        new ftpModel
                        {
                            caminho = "SYS/brabetra.zip",
                            arquivo = "brabetra.zip"
                        },
                        new ftpModel
                        {
                            caminho = "SYS/BrabeTraAPI.dll",
                            arquivo = "BrabeTraAPI.dll"
                        }
                };
                // fxFTP returns false if any single file failed, and then every file in the list
                // is fetched again over HTTPS into the same staging paths; the first HTTPS failure
                // ends the job.
                if (!fxFTP(arquivos))
                {
                    util.fxLista("Erro ao obter via FTP, tentando via download");
                    foreach (ftpModel item in arquivos)
                    {
                        util.fxLista("Baixando " + item.caminho);
                        if (!await DownloadEXE("https://downloads.example/" + item.caminho, "c:\\temp\\BrabeTra\\" + item.arquivo, item.arquivo))
                        {
                            return;
                        }
                    }
                }
                fxLabel("Descompactando arquivos, aguarde...");
                util.fxLista("Descompactando c:\\temp\\BrabeTra\\brabetra.zip");
                // Everything below relies on the extraction producing
                // c:\temp\BrabeTra\brabetra.accde, which is copied into each destination.
                if (ZIP.fxExtrair(@"c:\temp\BrabeTra\brabetra.zip", @"c:\temp\BrabeTra"))
                {
                    // The DLL step runs only when this returns true; otherwise each folder logs
                    // that Access is open, and only the accde is copied.
                    bool fechou = util.fxFechaServico("MSACCESS", "Microsoft Access", true);
                    if (fechou)
                    {
                        util.fxLista("Finalizando processos Microsoft Access");
                    }
                    // Becomes true once registration succeeds, so later folders skip the DLL step;
                    // a failed registration leaves it false, and the next folder tries again.
                    bool registrou = false;
                    // Atualiza nas pastas selecionadas
                    foreach (var item in _destino.Items)
                    {
                        fxLabel($"Atualizando\n{item}, aguarde...");
                        if (fechou)
                        {
                            if (!registrou)
                            {
                                string ateBrabeTraERP = string.Empty;
                                // Finds the installation root by cutting the path just after the
                                // first BrabeTraERP, ignoring case. For
                                // D:\Sistemas\BrabeTraERP\Loja, indice is 12 and the root becomes
                                // D:\Sistemas\BrabeTraERP (12 + 11 characters). A path without
                                // that word leaves the root empty, and the DLL step is skipped for
                                // that folder.
                                int indice = item.ToString().IndexOf("BrabeTraERP", StringComparison.OrdinalIgnoreCase);
                                if (indice != -1)
                                {
                                    ateBrabeTraERP = item.ToString().Substring(0, indice + "BrabeTraERP".Length);
                                }
                                if (!string.IsNullOrEmpty(ateBrabeTraERP))
                                {
                                    util.fxLista("Atualizando BrabeTraAPI.dll");
                                    // atualiza a dll e registra caso estiver fechada
                                    if (File.Exists(@"c:\temp\BrabeTra\BrabeTraAPI.dll"))
                                    {
                                        if (File.Exists(ateBrabeTraERP + @"\Config\DLL\BrabeTraAPI.dll"))
                                        {
                                            File.Delete(ateBrabeTraERP + @"\Config\DLL\BrabeTraAPI.dll");
                                        }
                                        if (File.Exists(ateBrabeTraERP + @"\Config\DLL\BrabeTraAPI.tlb"))
                                        {
                                            File.Delete(ateBrabeTraERP + @"\Config\DLL\BrabeTraAPI.tlb");
                                        }
                                    }
                                    util.fxLista($"Copiando c:\\temp\\BrabeTra\\BrabeTraAPI.dll para {ateBrabeTraERP}\\Config\\DLL\\BrabeTraAPI.dll");
                                    util.fxCopiaArquivos(@"c:\temp\BrabeTra\BrabeTraAPI.dll", ateBrabeTraERP + @"\Config\DLL\BrabeTraAPI.dll");

                                    if (File.Exists(@"c:\temp\BrabeTra\BrabeTraAPI.dll"))
                                    {
                                        util.fxLista("Registrando BrabeTraAPI.dll");
                                        if (!DLL.fxBrabeTraAPIDLL(ateBrabeTraERP + @"\Config\DLL"))
                                        {
                                            util.fxLista("Erro ao registrar BrabeTraAPI.dll");
                                        }
                                        else { registrou = true; }
                                    }
                                    else { util.fxLista("BrabeTraAPI.dll não encontrada na pasta temp"); }
                                }
                                else
                                {
                                    util.fxLista("Erro ao copiar BrabeTraAPI.dll, pasta Config não encontrada");
                                }
                            }
                        }
                        else
                        {
                            util.fxLista("Erro ao atualizar BrabeTraAPI.dll, Access aberto");
                        }
                        // The accde copy runs for every folder, whatever the outcome of the Access
                        // check or the DLL step.
                        util.fxLista($"Copiando c:\\temp\\BrabeTra\\brabetra.accde para {item}\\brabetra.accde");
                        util.fxCopiaArquivos(@"c:\temp\BrabeTra\brabetra.accde", $"{item}\\brabetra.accde");

                        fxLabel($"Inicializando\n{ item }, aguarde...");
                        util.fxLista($"Inicializando {item}\\brabetra.accde");
                    }
                    fxLabel("Limpando arquivos temporários, aguarde...");
                    util.fxLista("Deletando diretório c:\\temp\\BrabeTra");
                    // Staging is deleted before anything is launched; the accde copies already sit
                    // in each destination, so nothing started below reads from it.
                    Directory.Delete(@"c:\temp\BrabeTra", true);

                    fxLabel("Concluído.");
                    util.fxLista("Concluído");

                    // Opens each updated accde with its associated program, one process per
                    // folder, in list order.
                    foreach (var item in _destino.Items)
                    {
                        Process.Start($"{item}\\brabetra.accde");
                    }
                    // Application.Exit closes all forms only after the launches above have been
                    // started.
                    if (_fechar.Checked)
                    {
                        Application.Exit();
                    }
                }
                else
                {
                    // Reached only when extraction of brabetra.zip fails; the downloaded files
                    // stay in c:\temp\BrabeTra.
                    MessageBox.Show("Erro ao baixar brabetra.zip.", "Atenção");
                }
            }
            else if (_funcao == 2)
            {
                // Job 2: fresh install under the first destination, building BrabeTraERP\Config,
                // Config\DLL and a company folder named from _empresa.Text, then installing helper
                // programs, registering DLLs and setting Office trusted locations.
                fxLabel("Instalando, aguarde...");
                // Called with this installer's own executable name; its result is not used here.
                util.fxFechaServico("InstaladorBrabetraNovo.exe", "", true);
                util.fxLista("Conectando ao FTP " + _ftpBasePath);

                // Download de arquivos para instalação
                List<ftpModel> arquivos = new List<ftpModel> {
                    new ftpModel
                        {
                            caminho = "SYS/instalador.zip",
                            arquivo = "instalador.zip"
                        },
                        new ftpModel
                        {
                            caminho = "SYS/brabetra.zip",
                            arquivo = "brabetra.zip"
                        },
                        new ftpModel
                        {
                            caminho = "SYS/db.zip",
                            arquivo = "db.zip"
                        },
                        new ftpModel
                        {
                            caminho = "SYS/BrabeTraAPI.dll",
                            arquivo = "BrabeTraAPI.dll"
                        }
                    };
                // Four files, with progress reported for each in turn; the bar restarts for every
                // file because the percentage is per file.
                if (!fxFTP(arquivos, false))
                {
                    util.fxLista("Erro ao obter via FTP, tentando via download");
                    foreach (ftpModel item in arquivos)
                    {
                        util.fxLista("Baixando " + item.caminho);
                        if (!await DownloadEXE("https://downloads.example/" + item.caminho, "c:\\temp\\BrabeTra\\" + item.arquivo, item.arquivo))
                        {
                            return;
                        }
                    }
                }
                util.fxLista("Descompactando arquivos");
                // Extraction stops at the first failing archive, which skips all folder setup and
                // shows the error in the else branch below.
                List<string> zips = new List<string>
                    {
                        @"c:\temp\BrabeTra\instalador.zip",
                        @"c:\temp\BrabeTra\brabetra.zip",
                        @"c:\temp\BrabeTra\db.zip"
                    };
                bool zipErro = false;
                foreach (var item in zips)
                {
                    util.fxLista("Extraindo " + item);
                    if (!ZIP.fxExtrair(item, @"c:\temp\BrabeTra"))
                    {
                        zipErro = true;
                        break;
                    }
                }
                if (!zipErro)
                {
                    fxLabel("Limpando arquivos temporários, aguarde...");
                    // Only the zip archives are deleted; their extracted contents stay in
                    // c:\temp\BrabeTra to be moved into place.
                    foreach (var item in zips)
                    {
                        util.fxLista("Removendo arquivo " + item);
                        File.Delete(item);
                    }
                    // Items[0] is the install root: with D:\Sistemas selected, the system lands in
                    // D:\Sistemas\BrabeTraERP.
                    if (!Directory.Exists(_destino.Items[0] + "\\BrabeTraERP"))
                    {
                        fxLabel("Criando diretórios do sistema, aguarde...");
                        util.fxLista($"Criando diretório {_destino.Items[0]}\\BrabeTraERP");
                        Directory.CreateDirectory(_destino.Items[0] + @"\BrabeTraERP");
                    }
                    // Config and Empresa_1 are moved from staging only when the target does not
                    // exist yet, so an existing Config is kept, and the staged copy is removed
                    // later with the staging folder.
                    if (!Directory.Exists(_destino.Items[0] + @"\BrabeTraERP\Config"))
                    {
                        util.fxLista($"Instalando arquivos em {_destino.Items[0]}\\BrabeTraERP\\Config");
                        Directory.Move(@"c:\temp\BrabeTra\Config", _destino.Items[0] + @"\BrabeTraERP\Config");
                    }

                    fxLabel("Copiando DLLs, aguarde...");
                    if (!Directory.Exists(_destino.Items[0] + @"\BrabeTraERP\Config\DLL"))
                    {
                        Directory.CreateDirectory(_destino.Items[0] + @"\BrabeTraERP\Config\DLL");
                    }
                    // An existing DLL is kept; the staged one is copied only into an empty slot.
                    if (!File.Exists(_destino.Items[0] + @"\BrabeTraERP\Config\DLL\BrabeTraAPI.dll"))
                    {
                        util.fxLista($"Movendo de c:\\temp\\BrabeTra\\BrabeTraAPI.dll para {_destino.Items[0]}\\BrabeTraERP\\Config\\DLL\\BrabeTraAPI.dll");
                        util.fxCopiaArquivos(@"c:\temp\BrabeTra\BrabeTraAPI.dll", _destino.Items[0] + @"\BrabeTraERP\Config\DLL\BrabeTraAPI.dll");
                    }
                    if (!Directory.Exists(_destino.Items[0] + @"\BrabeTraERP\Empresa_1"))
                    {
                        util.fxLista($"Instalando arquivos em {_destino.Items[0]}\\BrabeTraERP\\Empresa_1");
                        Directory.Move(@"c:\temp\BrabeTra\Empresa_1", _destino.Items[0] + @"\BrabeTraERP\Empresa_1");
                    }
                    fxLabel("Criando diretório da empresa, aguarde...");
                    util.fxLista($"Renomeando de {_destino.Items[0]}\\BrabeTraERP\\Empresa_1 para {_destino.Items[0]}\\BrabeTraERP\\{_empresa.Text}");
                    // Renames the template folder to the company name, e.g. Empresa_1 becomes
                    // D:\Sistemas\BrabeTraERP\Loja_Centro. Directory.Move throws if that folder
                    // already exists, which ends the job through RunWorkerCompleted.
                    Directory.Move(_destino.Items[0] + @"\BrabeTraERP\Empresa_1", _destino.Items[0] + @"\BrabeTraERP\" + _empresa.Text);
                    util.fxLista($"Atualizando {_destino.Items[0]}\\BrabeTraERP\\{_empresa.Text}\\brabetra.accde");
                    File.Move(@"c:\temp\BrabeTra\brabetra.accde", _destino.Items[0] + @"\BrabeTraERP\" + _empresa.Text + @"\brabetra.accde");
                    // Gives a staged db.accdb the name DB.accdb before it is moved into the
                    // company's ANO folder.
                    if (File.Exists(@"c:\temp\BrabeTra\db.accdb"))
                    {
                        File.Move(@"c:\temp\BrabeTra\db.accdb", @"c:\temp\BrabeTra\DB.accdb");
                    }
                    util.fxLista($"Atualizando {_destino.Items[0]}\\BrabeTraERP\\{_empresa.Text}\\ANO\\DB.accdb");
                    // Any existing DB.accdb in ANO is deleted first, because File.Move throws when
                    // its target exists.
                    if (File.Exists(_destino.Items[0] + @"\BrabeTraERP\" + _empresa.Text + @"\ANO\DB.accdb"))
                    {
                        File.Delete(_destino.Items[0] + @"\BrabeTraERP\" + _empresa.Text + @"\ANO\DB.accdb");
                    }
                    File.Move(@"c:\temp\BrabeTra\DB.accdb", _destino.Items[0] + @"\BrabeTraERP\" + _empresa.Text + @"\ANO\DB.accdb");
                    // CreateDirectory does nothing when TMP already exists.
                    Directory.CreateDirectory(_destino.Items[0] + @"\BrabeTraERP\" + _empresa.Text + @"\TMP");


                    fxLabel("Configurando idioma pt-BR, aguarde...");
                    util.fxLista("Configurando idioma pt-BR");
                    util.ConfigurarSistemaParaBrasil();

                    if (_checkboxAtalhos.Checked)
                    {
                        fxLabel("Criando atalhos, aguarde...");
                        util.fxLista("Criando atalhos na área de trabalho");
                        // The shortcut goes on the public desktop, named from the company with
                        // underscores turned into spaces: Loja_Centro gives Loja Centro -
                        // BrabeTra.lnk.
                        util.CriarAtalho(_destino.Items[0] + @"\BrabeTraERP\" + _empresa.Text + @"\brabetra.accde",
                                        @"C:\Users\Public\Desktop\" + _empresa.Text.Replace("_", " ") + " - BrabeTra.lnk",
                                        _destino.Items[0] + @"\BrabeTraERP\Config\SYS\icon.ico");
                    }
                }
                else
                {
                    MessageBox.Show("Erro ao baixar " + _arquivo + ".", "Atenção");
                    return;
                }
                fxLabel("Registrando DLLs...");
                util.fxLista("Registrando DLLs");
                // _teste skips only the DLL registration; every other install step still runs.
                if (!_teste)
                {
                    fxRegistraDLL(_destino.Items[0] + @"\BrabeTraERP\Config\DLL");
                }
                // Each helper installer is downloaded only when its uninstall registry key is
                // absent. The download result is not checked here, because the install loop below
                // runs only files that exist.
                if (!util.IsProgramInstalled(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\UniNFe - Monitor de Documentos Fiscais Eletrônicos_is1"))
                {
                    util.fxLista("Baixando UniNFe");
                    await DownloadEXE("https://unimakedownload.nyc3.digitaloceanspaces.com/iuninfe5.exe",
                                _destino.Items[0] + @"\BrabeTraERP\Config\SYS\Programas\uninfe.exe", "UniNFe");
                }
                if (!util.IsProgramInstalled(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\UniDANFE_is1"))
                {
                    util.fxLista("Baixando UniDANFE");
                    await DownloadEXE("https://unimakedownload.nyc3.digitaloceanspaces.com/iunidanfe3.exe",
                                _destino.Items[0] + @"\BrabeTraERP\Config\SYS\Programas\unidanfe.exe", "UniDANFE");
                }
                if (!util.IsProgramInstalled(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\AccessImagine ActiveX 1.74"))
                {
                    util.fxLista("Baixando Access Imagine");
                    await DownloadEXE("https://access.bukrek.net/down/AccessImagine174.exe",
                                _destino.Items[0] + @"\BrabeTraERP\Config\SYS\Programas\AccessImagine174.exe", "Access Imagine");
                }

                // fxInstaladores repeats these registry checks and adds one more, so a file is run
                // only when the program is still missing and its installer is on disk.
                List<string> instaladores = fxInstaladores();
                foreach (var item in instaladores)
                {
                    if (File.Exists(item))
                    {
                        fxLabel("Instalando " + item + "...");
                        util.fxLista("Instalando " + item);
                        // Installers run one after another and each is waited on; the one whose
                        // lower-cased path contains the checked text runs with /quiet and no
                        // window, and the others start normally.
                        if (!item.ToLower().Contains("accessimagine"))
                        {
                            Process.Start(item).WaitForExit();
                        }
                        else
                        {
                            ProcessStartInfo psi = new ProcessStartInfo
                            {
                                FileName = item,
                                Arguments = "/quiet",
                                UseShellExecute = false,
                                CreateNoWindow = true
                            };
                            using (Process p = Process.Start(psi))
                            {
                                p.WaitForExit(); // Aguarda o processo terminar
                            }
                        }
                    }
                }
                // Resets the attributes of the installed accde and database to Normal; the
                // lower-case db.accdb names the same file as DB.accdb, because Windows file names
                // ignore case.
                File.SetAttributes(_destino.Items[0] + @"\BrabeTraERP\" + _empresa.Text + @"\brabetra.accde", FileAttributes.Normal);
                File.SetAttributes(_destino.Items[0] + @"\BrabeTraERP\" + _empresa.Text + @"\ANO\db.accdb", FileAttributes.Normal);

                util.fxLista("Configurando locais confiáveis Office");
                // Both the install root and the company folder are passed to
                // util.fxFluxoPermissoesOffice, in that order.
                util.fxFluxoPermissoesOffice(_destino.Items[0] + "");
                util.fxFluxoPermissoesOffice(_destino.Items[0] + @"\BrabeTraERP\" + _empresa.Text);

                fxLabel("Limpando arquivos temporários, aguarde...");
                util.fxLista("Removendo diretório c:\\temp\\BrabeTra");
                // Deletes staging, including anything not moved, such as a Config that already
                // existed at the destination.
                Directory.Delete(@"c:\temp\BrabeTra", true);

                // When the registry check finds no .NET 4.7.2 or later, the framework installer is
                // downloaded and run and the accde is not opened; otherwise the installed accde is
                // opened.
                if (!IsNetFramework472OrHigherInstalled())
                {
                    string frameWork = _destino.Items[0] + @"\BrabeTraERP\Config\SYS\Programas\netframework-4-7-2.exe";
                    util.fxLista("Baixando NET Framework");
                    await DownloadEXE("https://downloads.example/programas/netframework-4-7-2.exe",
                                frameWork, "NETFramework");
                    if (File.Exists(frameWork))
                    {
                        fxLabel("Instalando " + frameWork + "...");
                        util.fxLista("Instalando " + frameWork);
                        Process.Start(frameWork).WaitForExit();
                    }
                }
                else
                {
                    Process.Start(_destino.Items[0] + @"\BrabeTraERP\" + _empresa.Text + @"\brabetra.accde");
                }
                fxLabel("Concluído.");
                util.fxLista("Instalação concluída");

            }
            // Cópia dos arquivos da versão anterior
            else if (_funcao == 3)
            {
                // Job 3: migrates each company in Main._listaMigra from its old path. Clearing the
                // registered-DLL list means each DLL is registered at most once per migration run,
                // not once per company.
                _registrouDLL.Clear();
                // Primeiro vamos contar o total de arquivos que serão copiados e alimentar no ProgressBar
                int total = ficheiros.fxFicheiros("").Count;
                if (progressBar1.InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        progressBar1.Maximum = total * Main._listaMigra.Count;
                    }));
                }
                else
                {
                    progressBar1.Maximum = total * Main._listaMigra.Count;
                }
                // Irá percorrer para cada empresa que foi verificado na migração
                foreach (var item in Main._listaMigra)
                {
                    // Companies are handled strictly one after another; only the first downloads
                    // and extracts brabetra.zip, and later ones reuse the staged accde.
                    await fxCriaPastas(item);
                }
                fxLabel("Limpando arquivos temporários, aguarde...");
                util.fxLista("Deletando diretório c:\\temp\\BrabeTra");
                // Staging is removed only after the last company, so all companies copy the same
                // extracted accde.
                Directory.Delete(@"c:\temp\BrabeTra", true);
                util.fxLista("Migração concluída");
                fxLabel("Concluído.");
                if (progressBar1.InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        progressBar1.Value = 0;
                    }));
                }
                else
                {
                    progressBar1.Value = 0;
                }
            }
            else if (_funcao == 4)
            {
                // Job 4: starts from an empty staging folder, fetches the API installer archive
                // without progress reports, extracts it into the API folder under the current
                // directory, launches the extracted executable and closes this form.
                if (Directory.Exists(@"c:\temp\BrabeTra"))
                {
                    Directory.Delete(@"c:\temp\BrabeTra", true);
                }
                Directory.CreateDirectory(@"c:\temp\BrabeTra");
                List<ftpModel> arquivos = new List<ftpModel>
                    {
                      new ftpModel
                      {
                          caminho = "API/InstaladorAPINovo.zip",
                          arquivo = "InstaladorApiNovo.zip"
                      }
                    };
                if (!fxFTP(arquivos, true))
                {
                    util.fxLista("Erro ao obter via FTP, tentando via download");
                    foreach (ftpModel item in arquivos)
                    {
                        util.fxLista("Baixando " + item.caminho);
                        if (!await DownloadEXE("https://downloads.example/" + item.caminho, "c:\\temp\\BrabeTra\\" + item.arquivo, item.arquivo))
                        {
                            return;
                        }
                    }
                }
                // Descompactar o arquivo baixado nesse diretorio
                if (!ZIP.fxExtrair(@"c:\temp\BrabeTra\InstaladorAPINovo.zip", Directory.GetCurrentDirectory() + @"\API"))
                {
                    MessageBox.Show("Erro ao baixar o arquivo, consulte o log.");
                    return;
                }
                if (Directory.Exists(@"c:\temp\BrabeTra"))
                {
                    Directory.Delete(@"c:\temp\BrabeTra", true);
                }
                Process.Start(Directory.GetCurrentDirectory() + @"\API\InstaladorApiNovo.exe");

                // Close must run on the UI thread, hence the Invoke when called from the worker.
                if (this.InvokeRequired)
                {
                    Invoke(new Action(() => { Close(); }));
                }
                else
                {
                    Close();
                }
            }
            else if (_funcao == 5)
            {
                // Verifica se deve continuar o download
                if (!_nome.Contains("2010") && !_nome.Contains("2016"))
                    return;

                // Se o diretorio temp ainda existe, deleta
                if (Directory.Exists(@"c:\temp\BrabeTra"))
                {
                    Directory.Delete(@"c:\temp\BrabeTra", true);
                }
                // Instalação do AccessdatabaseEngine
                util.fxLista("Conectando ao FTP " + _ftpBasePath);
                // Job 5: a name such as 2016_64 chooses the archive with its _32 or _64 suffix
                // removed, here SYS/accessdatabaseengine2016.zip saved as Access Database Engine
                // 2016, and also chooses which extracted installer runs.
                List<ftpModel> arquivos = new List<ftpModel>
                    {
                      new ftpModel
                      {
                          caminho = "SYS/accessdatabaseengine" + _nome.Replace("_32", "").Replace("_64", "") + ".zip",
                          arquivo = "Access Database Engine " + _nome.Replace("_32", "").Replace("_64", "")
                      }
                    };
                // Copied before fxFTP, because fxFTP assigns each downloaded file's name to _nome;
                // the switch below reads this copy.
                string arquitetura = _nome;
                if (!fxFTP(arquivos))
                {
                    util.fxLista("Erro ao obter via FTP, tentando via download");
                    foreach (ftpModel item in arquivos)
                    {
                        util.fxLista("Baixando " + item.caminho);
                        if (!await DownloadEXE("https://downloads.example/" + item.caminho, "c:\\temp\\BrabeTra\\" + item.arquivo, item.arquivo))
                        {
                            return;
                        }
                    }
                }
                util.fxLista("Descompactando...");
                if (!ZIP.fxExtrair(@"c:\temp\BrabeTra\" + _nome, @"c:\temp\BrabeTra")) return;
                List<string> bits = new List<string>();
                // A _32 or _64 suffix picks a single installer; any other name, such as a plain
                // 2016, runs both, 32-bit first.
                switch (arquitetura)
                {
                    case "2010_32":
                    case "2016_32":
                        bits.Add("32");
                        break;
                    case "2010_64":
                    case "2016_64":
                        bits.Add("64");
                        break;
                    default:
                        bits.Add("32");
                        bits.Add("64");
                        break;
                }
                foreach (string item in bits)
                {
                    if (File.Exists(@"c:\temp\BrabeTra\" + item + "bit.exe"))
                    {
                        util.fxLista("Instalando versão " + item + "Bit");
                        // Runs quietly and waits for exit; code 0 is logged as OK and anything
                        // else as a failure, and the loop continues either way.
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = @"c:\temp\BrabeTra\" + item + "bit.exe",
                            Arguments = "/quiet",
                            UseShellExecute = false
                        };
                        using (Process process = Process.Start(startInfo))
                        {
                            process.WaitForExit(); // Aguarda o processo terminar
                            if (process.ExitCode == 0)
                            {
                                util.fxLista(item + "Bit OK");
                            }
                            else
                            {
                                util.fxLista(item + "Bit FALHOU");
                            }
                        }
                    }
                    else
                    {
                        util.fxLista("Versão " + item + "Bit não encontrada");
                    }
                }
                util.fxLista("Removendo arquivos temporários");
                if (Directory.Exists(@"c:\temp\BrabeTra"))
                {
                    Directory.Delete(@"c:\temp\BrabeTra", true);
                }
                util.fxLista("Concluído");
                MessageBox.Show("Concluído.");
            }
        }
        /// <summary>
        /// Reads the Release value from the 32-bit registry view of HKLM\SOFTWARE\Microsoft\NET
        /// Framework Setup\NDP\v4\Full. Returns true only when that value is an int of at least
        /// 461808. A missing key or value, a value of another type, or any exception yields false,
        /// so callers treat an unreadable registry as an older framework.
        /// </summary>
        public static bool IsNetFramework472OrHigherInstalled()
        {
            try
            {
                using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                                                        .OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
                {
                    if (ndpKey != null)
                    {
                        object releaseKey = ndpKey.GetValue("Release");
                        if (releaseKey is int release)
                        {
                            return release >= 461808;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro ao verificar a versão do .NET Framework: " + ex.Message);
            }

            return false;
        }
        /// <summary>
        /// Runs at the end of each migrated company. Every path that DLL.fxListaDLL returns for
        /// Config\DLL but which is absent on disk is queued for download if it matches one of three
        /// known names. The queued files are then fetched over SFTP without progress and copied
        /// into Config\DLL, and the folder is registered unless _teste is set.
        /// </summary>
        private void fxDLLS()
        {
            // Registro de DLLs
            fxLabel("Registrando DLLs...");
            util.fxLista("Registrando DLLs");
            List<ftpModel> itens = new List<ftpModel>();
            foreach (string item in DLL.fxListaDLL(_destino.Items[0] + @"\BrabeTraERP\Config\DLL"))
            {
                if (!File.Exists(item))
                {
                    // A missing file that matches none of these three names is only logged, never
                    // downloaded.
                    if (item.Contains("AccessImagine.ocx"))
                    {
                        itens.Add(new ftpModel { caminho = "SYS/AccessImagine.ocx", arquivo = "AccessImagine.ocx" });
                    }
                    else if (item.Contains("AccessImagine64.ocx"))
                    {
                        itens.Add(new ftpModel { caminho = "SYS/AccessImagine64.ocx", arquivo = "AccessImagine64.ocx" });
                    }
                    else if (item.Contains("BrabeTraAPI.dll"))
                    {
                        itens.Add(new ftpModel { caminho = "SYS/BrabeTraAPI.dll", arquivo = "BrabeTraAPI.dll" });
                    }
                    util.fxLista(item + " não encontrado.\nSerá baixado do FTP.");
                }
            }
            if (itens.Count > 0)
            {
                // The return value is not used; each copy below checks that the staged file exists
                // instead.
                fxFTP(itens, true);
                foreach (ftpModel item in itens)
                {
                    if (File.Exists(@"c:\temp\BrabeTra\" + item.arquivo))
                    {
                        util.fxCopiaArquivos(@"c:\temp\BrabeTra\" + item.arquivo,
                                                $@"{_destino.Items[0]}\BrabeTraERP\Config\DLL\{item.arquivo}");
                    }
                }
            }
            if (!_teste)
            {
                fxRegistraDLL(_destino.Items[0] + @"\BrabeTraERP\Config\DLL");
            }
        }
        /// <summary>
        /// Migrates one company. It copies every entry from ficheiros.fxFicheiros(empresa) out of
        /// the old path into destino, where flag 0 marks a folder and any other flag a single file.
        /// Then it adds shortcuts, may restart a helper, installs the current accde, sets
        /// attributes and Office locations, fixes the DLLs and opens the company's accde. Each copy
        /// runs on the thread pool, but awaiting it keeps the copies sequential.
        /// </summary>
        public async Task fxCriaPastas(Main.migraModel info)
        {
            string destino = $@"{_destino.Items[0]}\BrabeTraERP";
            string empresa = info.empresa;
            string origem = info.path;
            await Task.Delay(500);

            if (!Directory.Exists(destino))
            {
                util.fxLista("Criando diretório " + destino);
                Directory.CreateDirectory(destino);
            }
            // Cópia de arquivos
            int count = 0;
            List<ficheiros.itens> lista = ficheiros.fxFicheiros(empresa);
            foreach (var item in lista)
            {
                count++;
                util.fxLista("Copiando de " + item.origem + " para " + item.destino);
                // Both controls belong to the same UI thread, so if either needs marshalling, both
                // updates go through Invoke together.
                if (progressBar1.InvokeRequired || lblBaixando.InvokeRequired)
                {
                    Invoke(new Action(() =>
                    {
                        lblBaixando.Text = empresa + " - Copiando " + item.origem + "...";
                        progressBar1.Value++;
                    }));
                }
                else
                {
                    lblBaixando.Text = empresa + " - Copiando " + item.origem + "...";
                    progressBar1.Value++;
                }
                await Task.Delay(100);
                switch (item.flag)
                {
                    case 0:
                        await Task.Run(() =>
                        {
                            // These shared util fields are written before each folder copy, so
                            // they always describe the folder being copied right now.
                            util._totalCopiaPasta = util.ContarArquivosEmPasta(origem + @"\" + item.origem);
                            util._countCopiaPasta = 0;
                            util._pastaCopiaPasta = origem + @"\" + item.origem;

                            // A source entry that does not exist is skipped without a log line,
                            // for folders and files alike.
                            if (Directory.Exists(origem + @"\" + item.origem))
                            {
                                if (!util.fxCopiarPasta(origem + @"\" + item.origem, destino + @"\" + item.destino))
                                {
                                    util.fxLista("Erro ao copiar " + origem + @"\" + item.origem);
                                }
                            }
                        });
                        break;
                    default:
                        await Task.Run(() =>
                        {
                            if (File.Exists(origem + @"\" + item.origem))
                            {
                                if (!util.fxCopiaArquivos(origem + @"\" + item.origem, destino + @"\" + item.destino))
                                {
                                    util.fxLista("Erro ao copiar " + origem + @"\" + item.origem);
                                }
                            }
                        });
                        break;
                }
            }
            ficheiros.fxDiretorios(destino, empresa);
            if (_checkboxAtalhos.Checked)
            {
                util.fxLista("Criando atalhos na área de trabalho");
                util.VerificarAtalhos(origem + @"\brabetra.accde");
                util.CriarAtalho(destino + @"\" + empresa + @"\brabetra.accde",
                                @"C:\Users\Public\Desktop\" + empresa + " - BrabeTra.lnk",
                                destino + @"\Config\SYS\icon.ico");
            }
            // The helper is stopped and started again only when its checkbox is set and its
            // executable exists at that fixed path; the optional log-off of Windows users happens
            // in between.
            if (_uninfe.Checked && File.Exists("C:\\Unimake\\UniNFe\\uninfe.exe"))
            {
                fxLabel("Parando UniNFe...");
                util.fxLista("Parando UniNFe");
                util.fxFechaServico("uninfe", "UniNFe", false);
                if (_deslogar.Checked)
                {
                    fxLabel("Deslogando usuários no Windows...");
                    util.fxLista("Deslogando usuários no Windows");
                    util.deslogaUsuarios();
                }
                fxLabel("Iniciando UniNFe...");
                util.fxLista("Iniciando UniNFe");
                Process.Start("C:\\Unimake\\UniNFe\\uninfe.exe");
            }
            // Nothing in this method deletes the staged brabetra.zip, so finding it means an
            // earlier company or run already downloaded it; it is then assumed to be extracted,
            // and the download is skipped.
            bool versaoNova = false;
            if (File.Exists(@"c:\temp\BrabeTra\brabetra.zip"))
            {
                versaoNova = true;
            }
            if (!versaoNova)
            {
                fxLabel("Baixando arquivos, aguarde...");
                util.fxLista("Conectando ao FTP " + _ftpBasePath);
                List<ftpModel> arquivos = new List<ftpModel>
                    { 
                        new ftpModel
                        {
                            caminho = "SYS/brabetra.zip",
                            arquivo = "brabetra.zip"
                        }
                    };
                if (!fxFTP(arquivos, true))
                {
                    util.fxLista("Erro ao obter via FTP, tentando via download");
                    foreach (ftpModel item in arquivos)
                    {
                        util.fxLista("Baixando " + item.caminho);
                        if (!await DownloadEXE("https://downloads.example/" + item.caminho, "c:\\temp\\BrabeTra\\" + item.arquivo, item.arquivo))
                        {
                            return;
                        }
                    }
                }
                fxLabel("Descompactando arquivos, aguarde...");
                util.fxLista("Descompactando c:\\temp\\BrabeTra\\brabetra.zip");
                // A failed extraction returns before the accde copy, attributes, Office settings
                // and DLL steps, and the accde is not opened; DoWork then moves on to the next
                // company.
                if (!ZIP.fxExtrair(@"c:\temp\BrabeTra\brabetra.zip", @"c:\temp\BrabeTra")) return;
                versaoNova = true;
            }
            if (versaoNova)
            {
                fxLabel("Atualizando, aguarde...");
                util.fxLista($@"Copiando c:\temp\BrabeTra\brabetra.accde para {destino}\{empresa}\brabetra.accde");
                util.fxCopiaArquivos(@"c:\temp\BrabeTra\brabetra.accde", destino + @"\" + empresa + @"\brabetra.accde");

                util.fxLista("Aplicando permissões de pastas");
                if (!Directory.Exists(destino + @"\Config\Backup"))
                {
                    Directory.CreateDirectory(destino + @"\Config\Backup");
                }
            }
            else
            {
                util.fxLista("Erro ao baixar brabetra.zip, atualize manualmente");
            }
            File.SetAttributes(destino + @"\" + empresa + @"\brabetra.accde", FileAttributes.Normal);
            File.SetAttributes(destino + @"\" + empresa + @"\ANO\db.accdb", FileAttributes.Normal);
            fxLabel("Configurando locais confiáveis Office...");
            util.fxLista("Configurando locais confiáveis Office");
            util.fxFluxoPermissoesOffice(destino);
            util.fxFluxoPermissoesOffice(destino + @"\" + empresa);
            // fxDLLS works on Items[0]\BrabeTraERP\Config\DLL, which is the Config folder of the
            // same destino used here.
            fxDLLS();
            Process.Start(destino + "\\" + empresa + "\\brabetra.accde");

        }
        /// <summary>
        /// Lists installer paths under Config\SYS\Programas for each helper whose uninstall key is
        /// absent, in a fixed order. Paths are returned whether or not the file exists, so the
        /// caller checks File.Exists. cbSetup.exe is not downloaded in this class; it runs only if
        /// the extracted Config folder brought it.
        /// </summary>
        private List<string> fxInstaladores()
        {
            List<string> instaladores = new List<string>();
            if (!util.IsProgramInstalled(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\UniNFe - Monitor de Documentos Fiscais Eletrônicos_is1"))
            {
                instaladores.Add(_destino.Items[0] + @"\BrabeTraERP\Config\SYS\Programas\uninfe.exe");
            }
            if (!util.IsProgramInstalled(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\UniDANFE_is1"))
            {
                instaladores.Add(_destino.Items[0] + @"\BrabeTraERP\Config\SYS\Programas\unidanfe.exe");
            }
            if (!util.IsProgramInstalled(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\CobBackup11"))
            {
                instaladores.Add(_destino.Items[0] + @"\BrabeTraERP\Config\SYS\Programas\cbSetup.exe");
            }
            if (!util.IsProgramInstalled(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\AccessImagine ActiveX 1.74"))
            {
                instaladores.Add(_destino.Items[0] + @"\BrabeTraERP\Config\SYS\Programas\AccessImagine174.exe");
            }
            return instaladores;
        }
        /// <summary>
        /// Can be called from the worker or the UI thread; from the worker it marshals with Invoke,
        /// which blocks until the text is set.
        /// </summary>
        private void fxLabel(string texto)
        {
            if (lblBaixando.InvokeRequired)
            {
                Invoke(new Action(() =>
                {
                    lblBaixando.Text = texto;
                }));
            }
            else
            {
                lblBaixando.Text = texto;
            }
        }
        /// <summary>
        /// Registers each file that DLL.fxListaDLL returns for path, skipping file names already in
        /// _registrouDLL. BrabeTraAPI.dll goes through DLL.fxBrabeTraAPIDLL with its folder, and
        /// every other file through DLL.RegistrarDLL. Only successes are recorded, so a failed file
        /// is tried again on the next call.
        /// </summary>
        public void fxRegistraDLL(string path)
        {
            foreach (string item in DLL.fxListaDLL(path))
            {
                // Already registered during this run, so nothing is done.
                if (_registrouDLL.Contains(Path.GetFileName(item)))
                {

                }
                else if (Path.GetFileName(item) == "BrabeTraAPI.dll")
                {
                    util.fxLista("Registrando BrabeTraAPI.dll");
                    // Removing \BrabeTraAPI.dll from the full path leaves its folder:
                    // D:\X\Config\DLL\BrabeTraAPI.dll gives D:\X\Config\DLL.
                    if (!DLL.fxBrabeTraAPIDLL(item.Replace(@"\BrabeTraAPI.dll", "")))
                    {
                        util.fxLista("Erro ao registrar BrabeTraAPI.dll");
                    }
                    else { _registrouDLL.Add(Path.GetFileName(item)); }
                }
                else
                {
                    util.fxLista("Registrando " + item);
                    if (!DLL.RegistrarDLL(item))
                    {
                        util.fxLista("Erro ao registrar " + item);
                    }
                    else { _registrouDLL.Add(Path.GetFileName(item)); }
                }
            }
        }
        /// <summary>
        /// Runs on the UI thread for each ReportProgress from fxFTP; _nome holds the file being
        /// fetched, so the label reads, for example, Baixando db.zip.. 42%.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            lblBaixando.Text = $"Baixando {_nome}.. {e.ProgressPercentage}%";
            progressBar1.Value = e.ProgressPercentage;
        }
        /// <summary>
        /// One download: caminho is the remote SFTP path and also the suffix of the HTTPS fallback
        /// URL; arquivo is the file name used inside c:\temp\BrabeTra.
        /// </summary>
        public class ftpModel
        {
            public string caminho { get; set; }
            public string arquivo { get; set; }
        }
        /// <summary>
        /// Opens one SFTP connection for the whole list and downloads each file in order into
        /// c:\temp\BrabeTra, creating that folder if needed. A failure on one file is logged and
        /// the loop goes on, so the result is true only if every file succeeded. A connection-level
        /// error shows a message box and returns false. The client is disconnected and disposed in
        /// finally on every path.
        /// </summary>
        public bool fxFTP(List<ftpModel> arquivos, bool ignoraProgress = false)
        {
            SftpClient sftp = null;
            try
            {
                sftp = new SftpClient(_ftpBasePath, _ftpUser, _ftpPass);
                // The server key is accepted only when its SHA-256 fingerprint equals _ftpHostKey;
                // otherwise Connect throws, and the outer catch returns false.
                sftp.HostKeyReceived += (sender, e) => e.CanTrust = e.FingerPrintSHA256 == _ftpHostKey;
                sftp.Connect();
                bool baixouTodos = true;
                foreach (ftpModel item in arquivos)
                {
                    // Overwriting the shared _nome makes the ProgressChanged label name the
                    // current file.
                    _nome = item.arquivo;
                    if (!Directory.Exists(@"c:\temp\BrabeTra"))
                    {
                        Directory.CreateDirectory(@"c:\temp\BrabeTra");
                    }
                    string remoteFilePath = item.caminho;
                    string localFilePath = @"c:\temp\BrabeTra\" + item.arquivo;
                    // Tentar baixar o arquivo por SFTP...
                    try
                    {
                        util.fxLista("Baixando " + item.caminho);
                        // The remote size is read first so each 8 KB chunk can be turned into a
                        // percentage.
                        var fileAttributes = sftp.GetAttributes(remoteFilePath);
                        long totalBytes = fileAttributes.Size;

                        using (var sftpFile = sftp.OpenRead(remoteFilePath))
                        {
                            using (var fileStream = File.Create(localFilePath))
                            {
                                byte[] buffer = new byte[8192]; // Buffer de 8 KB
                                int bytesRead;
                                long bytesCopied = 0;

                                while ((bytesRead = sftpFile.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    fileStream.Write(buffer, 0, bytesRead);
                                    bytesCopied += bytesRead;
                                    if (!ignoraProgress)
                                    {
                                        // Calcula o progresso baseado nos bytes copiados e total de bytes
                                        int progressPercentage = (int)((bytesCopied * 100) / totalBytes);
                                        backgroundWorker1.ReportProgress(progressPercentage);
                                    }
                                }
                            }
                        }
                        if (!File.Exists(localFilePath))
                        {
                            util.fxLista("Erro ao baixar " + item.arquivo + " via SFTP");
                            baixouTodos = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        util.fxLista("Erro ao baixar " + item.arquivo + ": " + ex.Message);
                        baixouTodos = false;
                    }
                }
                return baixouTodos;
            }
            catch (Exception ex)
            {
                util.fxLista(ex.Message);
                MessageBox.Show("Ocorreu um erro: " + ex.Message);
                return false;
            }
            finally
            {
                if (sftp != null)
                {
                    if (sftp.IsConnected) sftp.Disconnect();
                    sftp.Dispose();
                }
            }
        }
        /// <summary>
        /// Toggles the log list and resizes the form between a compact 643x119 and a full 643x425
        /// window, with the button text following the state.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            listBox1.Visible = !listBox1.Visible;
            Size = (!listBox1.Visible ? new Size(643, 119) : new Size(643, 425));
            button1.Text = (!listBox1.Visible ? "Detalhes" : "Menos");
        }
        /// <summary>
        /// Downloads to a temporary name with _download before the extension, then renames it to
        /// the final path, so a partial file never sits at caminhoDestino. For example,
        /// c:\temp\BrabeTra\db.zip is fetched as c:\temp\BrabeTra\db_download.zip. Returns true
        /// only when that rename happened; an exception shows a message box and returns false.
        /// </summary>
        private async Task<bool> DownloadEXE(string url, string caminhoDestino, string nomeArquivo)
        {
            try
            {
                if (File.Exists(caminhoDestino))
                {
                    File.Delete(caminhoDestino);
                }

                string extensao = Path.GetExtension(caminhoDestino);
                caminhoDestino = Path.ChangeExtension(caminhoDestino, null) + "_download" + extensao;
                using (WebClient client = new WebClient())
                {
                    // The handler checks InvokeRequired before touching the bar and label, so it
                    // works whichever thread raises the event.
                    client.DownloadProgressChanged += (sender, e) =>
                    {
                        if (progressBar1.InvokeRequired)
                        {
                            Invoke(new Action(() =>
                            {
                                progressBar1.Value = e.ProgressPercentage;
                                lblBaixando.Text = $"Baixando {nomeArquivo} {e.ProgressPercentage}%";
                            }));
                        }
                        else
                        {
                            progressBar1.Value = e.ProgressPercentage;
                            lblBaixando.Text = $"Baixando {nomeArquivo} {e.ProgressPercentage}%";
                        }
                    };
                    await client.DownloadFileTaskAsync(new Uri(url), caminhoDestino);
                    // Removes any file at the final path first, because File.Move throws when its
                    // target exists.
                    if (File.Exists(caminhoDestino.Replace("_download", "")))
                    {
                        File.Delete(caminhoDestino.Replace("_download", ""));
                    }
                }
                if (File.Exists(caminhoDestino))
                {
                    File.Move(caminhoDestino, caminhoDestino.Replace("_download", ""));
                    return true;
                }
                else { return false; }
            }
            catch (Exception ex)
            {
                // caminhoDestino already carries the _download suffix here if the exception came
                // after it was reassigned above.
                MessageBox.Show("Erro ao baixar " + caminhoDestino + "\n" + ex.Message);
                return false;
            }
        }

        private ProgressBar progressBar1;
        private Label lblBaixando;
        private BackgroundWorker backgroundWorker1;
        private Button button1;
        private ListBox listBox1;
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires the worker: DoWork blocks on the async job,
        /// RunWorkerCompleted logs any exception message, and ProgressChanged updates the label and
        /// bar. The form opens centred with the log visible and the button reading Menos, matching
        /// the expanded state that button1_Click toggles.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Progresso));
            this.progressBar1 = new ProgressBar();
            this.lblBaixando = new Label();
            this.backgroundWorker1 = new BackgroundWorker();
            this.button1 = new Button();
            this.listBox1 = new ListBox();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(93, 44);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(522, 23);
            this.progressBar1.TabIndex = 0;
            // 
            // lblBaixando
            // 
            this.lblBaixando.Location = new Point(12, 5);
            this.lblBaixando.Name = "lblBaixando";
            this.lblBaixando.Size = new Size(603, 36);
            this.lblBaixando.TabIndex = 1;
            this.lblBaixando.Text = "Conectando...";
            this.lblBaixando.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += (sender, e) => this.backgroundWorker1_DoWork(sender, e).GetAwaiter().GetResult();
            this.backgroundWorker1.RunWorkerCompleted += (sender, e) => { if (e.Error != null) util.fxLista("Ocorreu um erro: " + e.Error.Message); };
            this.backgroundWorker1.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            // 
            // button1
            // 
            this.button1.Location = new Point(12, 44);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Menos";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new Point(12, 76);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new Size(603, 303);
            this.listBox1.TabIndex = 20;
            // 
            // Progresso
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(627, 386);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.lblBaixando);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Progresso";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Progresso";
            this.ResumeLayout(false);
        }
    }
}
