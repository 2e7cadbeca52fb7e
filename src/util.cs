/*
 * Gathers the helpers that the installer's jobs share. A details line goes both to the progress
 * window's list and to a log file beside the program. fxCMD, fxFechaServico and the copy helpers
 * catch their own errors, log them and return false. Folder copying reports progress through
 * static counters that the caller sets, so Progresso's static controls must exist before fxLista
 * or fxCopiarPasta runs. The remaining helpers edit the registry, manage desktop shortcuts through
 * WScript.Shell and log off other sessions.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace InstaladorBrabetraNovo
{
    public class util
    {
        // Progresso da cópia de pastas, preenchido por Progresso.fxCriaPastas
        public static int _totalCopiaPasta;
        /// <summary>
        /// Counts files copied so far. fxCopiarPasta increments it and never resets it, so the
        /// count runs on across several folder copies until the caller sets it back to zero.
        /// </summary>
        public static int _countCopiaPasta;
        public static string _pastaCopiaPasta;

        /// <summary>
        /// Shows the line in the details list of the progress window and writes it to the log.
        /// </summary>
        public static void fxLista(string texto)
        {
            // When this is called from a worker thread, Invoke runs the add on the thread that
            // owns the list, because the control must not be touched from another thread.
            if (Progresso._listBox.InvokeRequired)
            {
                Progresso._listBox.Invoke(new Action(() => { Progresso._listBox.Items.Add(texto); }));
            }
            else
            {
                Progresso._listBox.Items.Add(texto);
            }
            fxLog(texto);
        }

        /// <summary>
        /// Appends a dated line to log.txt beside the program.
        /// </summary>
        public static void fxLog(string texto)
        {
            // BaseDirectory is the program's folder, not the current directory. AppendAllText
            // creates the file on first use, and each line starts with the day/month/year and the
            // 24-hour time.
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"),
                               DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " - " + texto + Environment.NewLine);
        }

        /// <summary>
        /// Runs the command line through cmd.exe with no window; when aguardar, waits and returns
        /// true for exit code 0.
        /// </summary>
        public static bool fxCMD(string comando, bool aguardar)
        {
            try
            {
                // /c makes cmd run the line and then exit. UseShellExecute must be false for
                // CreateNoWindow to hide the window.
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/c " + comando,
                    CreateNoWindow = true,
                    UseShellExecute = false
                };
                using (Process process = Process.Start(startInfo))
                {
                    if (!aguardar)
                    {
                        // Without waiting, the result is true as soon as the process starts,
                        // whatever the command does afterwards.
                        return true;
                    }
                    process.WaitForExit();
                    // cmd exits with the code of the last command it ran, so a logoff that fails,
                    // for example, gives false.
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                fxLog("Erro ao executar " + comando + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Ends every process named processo; true when none of them is left running.
        /// </summary>
        public static bool fxFechaServico(string processo, string nome, bool aguardar)
        {
            // GetProcessesByName takes the name without .exe. With no match the loop does nothing
            // and true is returned.
            foreach (Process p in Process.GetProcessesByName(processo))
            {
                try
                {
                    p.Kill();
                    // Kill does not wait for the process to end, so without aguardar the process
                    // may still be running when this returns.
                    if (aguardar)
                    {
                        p.WaitForExit();
                    }
                }
                catch (Exception ex)
                {
                    fxLog("Erro ao fechar " + nome + ": " + ex.Message);
                    // Stops at the first process that can't be killed and leaves the rest running.
                    // nome is used only in the log line.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies one file, overwriting it and creating the destination folder when missing.
        /// </summary>
        public static bool fxCopiaArquivos(string origem, string destino)
        {
            try
            {
                // GetFullPath comes first because a bare file name has no directory part, and
                // CreateDirectory would reject it. It also resolves relative paths against the
                // current directory.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destino)));
                File.Copy(origem, destino, true);
                return true;
            }
            catch (Exception ex)
            {
                fxLog("Erro ao copiar " + origem + " para " + destino + ": " + ex.Message);
                return false;
            }
        }

        public static int ContarArquivosEmPasta(string pasta)
        {
            // A missing folder counts as zero instead of throwing. Otherwise, files in every
            // subfolder are counted.
            if (!Directory.Exists(pasta))
            {
                return 0;
            }
            return Directory.GetFiles(pasta, "*", SearchOption.AllDirectories).Length;
        }

        /// <summary>
        /// Copies the folder tree, overwriting, and shows how many of its files were copied.
        /// </summary>
        public static bool fxCopiarPasta(string origem, string destino)
        {
            try
            {
                Directory.CreateDirectory(destino);
                // Folders are created before files, so empty folders are copied too and every file
                // already has its parent folder.
                foreach (string pasta in Directory.GetDirectories(origem, "*", SearchOption.AllDirectories))
                {
                    // The relative part is cut off by the length of origem, so C:\A\DOC\a\b gives
                    // \a\b, which is appended to destino. This needs origem and destino given
                    // without a trailing separator.
                    Directory.CreateDirectory(destino + pasta.Substring(origem.Length));
                }
                foreach (string arquivo in Directory.GetFiles(origem, "*", SearchOption.AllDirectories))
                {
                    File.Copy(arquivo, destino + arquivo.Substring(origem.Length), true);
                    _countCopiaPasta++;
                    // Shows the folder name on the first line and a count such as Copiando 2 de 3
                    // on the second.
                    string texto = $"{_pastaCopiaPasta}\nCopiando {_countCopiaPasta} de {_totalCopiaPasta}";
                    if (Progresso._lblBaixando.InvokeRequired)
                    {
                        Progresso._lblBaixando.Invoke(new Action(() => { Progresso._lblBaixando.Text = texto; }));
                    }
                    else
                    {
                        Progresso._lblBaixando.Text = texto;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                fxLog("Erro ao copiar " + origem + " para " + destino + ": " + ex.Message);
                return false;
            }
        }

        public static bool IsProgramInstalled(string chave)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(chave))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Sets the user's regional settings to pt-BR.
        /// </summary>
        public static void ConfigurarSistemaParaBrasil()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Control Panel\International"))
            {
                key.SetValue("LocaleName", "pt-BR");
                key.SetValue("sShortDate", "dd/MM/yyyy");
                key.SetValue("sDecimal", ",");
                key.SetValue("sThousand", ".");
                key.SetValue("sList", ";");
                key.SetValue("sCurrency", "R$");
            }
        }

        /// <summary>
        /// Makes the folder an Access trusted location, with its subfolders, for Office 2007 to 2016+.
        /// </summary>
        public static void fxFluxoPermissoesOffice(string pasta)
        {
            // One key is written per Office version number, so the folder is trusted whichever of
            // these versions is installed.
            foreach (string versao in new[] { "12.0", "14.0", "15.0", "16.0" })
            {
                using (RegistryKey locais = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\" + versao + @"\Access\Security\Trusted Locations"))
                {
                    string[] nomes = locais.GetSubKeyNames();
                    bool existe = false;
                    foreach (string nome in nomes)
                    {
                        using (RegistryKey local = locais.OpenSubKey(nome))
                        {
                            // |= keeps existe true once any location already has this path,
                            // compared without case.
                            existe |= string.Equals(local.GetValue("Path") as string, pasta, StringComparison.OrdinalIgnoreCase);
                        }
                    }
                    if (existe)
                    {
                        // Skips versions that already trust the folder, so running this again adds
                        // no duplicate.
                        continue;
                    }
                    int n = 0;
                    // Finds the lowest unused LocationN name: with Location0 and Location1
                    // present, n ends at 2.
                    while (Array.Exists(nomes, nome => nome.Equals("Location" + n, StringComparison.OrdinalIgnoreCase)))
                    {
                        n++;
                    }
                    using (RegistryKey local = locais.CreateSubKey("Location" + n))
                    {
                        local.SetValue("Path", pasta);
                        local.SetValue("AllowSubfolders", 1, RegistryValueKind.DWord);
                        local.SetValue("Description", "BrabeTra");
                    }
                }
            }
        }

        /// <summary>
        /// Writes the shortcut atalho to alvo through the Windows Script Host shell object.
        /// </summary>
        public static void CriarAtalho(string alvo, string atalho, string icone)
        {
            try
            {
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                dynamic link = shell.CreateShortcut(atalho);
                link.TargetPath = alvo;
                link.WorkingDirectory = Path.GetDirectoryName(alvo);
                link.IconLocation = icone;
                link.Save();
            }
            catch (Exception ex)
            {
                fxLog("Erro ao criar atalho " + atalho + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the desktop shortcuts, public and the user's, that point to alvo.
        /// </summary>
        public static void VerificarAtalhos(string alvo)
        {
            try
            {
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                // The common desktop is scanned first. An exception on either desktop, such as
                // having no right to delete there, ends the whole scan.
                foreach (string pasta in new[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory),
                                                 Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) })
                {
                    foreach (string arquivo in Directory.GetFiles(pasta, "*.lnk"))
                    {
                        // CreateShortcut on an existing .lnk loads it, so TargetPath is the saved
                        // target.
                        string destino = shell.CreateShortcut(arquivo).TargetPath;
                        if (string.Equals(destino, alvo, StringComparison.OrdinalIgnoreCase))
                        {
                            File.Delete(arquivo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                fxLog("Erro ao verificar atalhos de " + alvo + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Logs off every other Windows session listed by "query user".
        /// </summary>
        public static void deslogaUsuarios()
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "query",
                    Arguments = "user",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                string saida;
                using (Process process = Process.Start(startInfo))
                {
                    // Output is read to the end before WaitForExit, which keeps a full output
                    // buffer from blocking both processes.
                    saida = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
                // The session running this program is never logged off.
                int sessao = Process.GetCurrentProcess().SessionId;
                // USERNAME SESSIONNAME ID STATE ...: the ID is the first number of the line
                foreach (string linha in saida.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // '>' is split off because query user marks the current session's line with
                    // it. For >usuario console 1 Active, the fields are usuario, console and 1, so
                    // the ID is 1.
                    foreach (string campo in linha.Split(new[] { ' ', '>' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (int.TryParse(campo, out int id))
                        {
                            if (id != sessao)
                            {
                                fxCMD("logoff " + id, true);
                            }
                            // Only the first number on a line is used. Lines without a number,
                            // such as the header, are skipped.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including query not being found, stops the remaining logoffs and is
                // only logged.
                fxLog("Erro ao deslogar usuários: " + ex.Message);
            }
        }
    }
}
