/*
 * Registers the BrabeTraAPI.dll COM library with both the 32-bit and 64-bit regasm tools, and
 * registers other libraries silently through regsvr32. fxBrabeTraAPIDLL drives the regasm path in
 * a fixed order. DeletaRegistroBrabeTraAPI first clears a fixed type library key in the 32-bit
 * registry view, and VerificaRegistroBrabeTraAPI then confirms that the key is gone. Any old .tlb
 * beside the DLL is deleted, and both regasm commands run last. DeletaRegistroBrabeTraAPI opens
 * HKEY_LOCAL_MACHINE for writing, so it returns false when the process lacks rights, and no
 * registration runs.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Security;
using System.Windows.Forms;
namespace InstaladorBrabetraNovo
{
    /// <summary>
    /// Installs the system's COM components: registers BrabeTraAPI.dll through regasm and other
    /// libraries through regsvr32.
    /// </summary>
    public class DLL
    {
        /// <summary>
        /// Returns a one-item list holding the BrabeTraAPI.dll path under the given folder.
        /// </summary>
        public static List<String> fxListaDLL(String path)
        {
            List<String> lista = new List<String>();
            // Joins the folder and file name with a single backslash, so a folder such as C:\App
            // gives C:\App\BrabeTraAPI.dll.
            lista.Add(path + "\\BrabeTraAPI.dll");
            return lista;
        }

        /// <summary>
        /// Returns true only when four things hold: the DLL exists, the old type library key was
        /// cleared, the key is confirmed absent, and util.fxCMD reports success for both regasm
        /// runs. If an earlier step fails, s1 and s2 stay false and regasm never runs.
        /// </summary>
        public static bool fxBrabeTraAPIDLL(String path)
        {
            // Removes a trailing file name, so the folder and the full DLL path are both accepted;
            // the steps below append the name to the folder.
            path = path.Replace("\\BrabeTraAPI.dll", "");
            if (File.Exists(path + "\\BrabeTraAPI.dll"))
            {
                bool s1 = false;
                bool s2 = false;

                if (DeletaRegistroBrabeTraAPI())
                {
                    if (!VerificaRegistroBrabeTraAPI())
                    {
                        // The old type library is removed first so that regasm's /tlb option
                        // writes a fresh one next to the DLL.
                        if (File.Exists(path + "\\BrabeTraAPI.tlb"))
                        {
                            File.Delete(path + "\\BrabeTraAPI.tlb");
                        }
                        // One command uses the Framework folder for the 32-bit registration and
                        // the other uses Framework64 for the 64-bit one. /codebase records the
                        // DLL's file location in the registration.
                        String cmd1 = "c:\\Windows\\Microsoft.NET\\Framework\\v4.0.30319\\regasm.exe \"" + path + "\\BrabeTraAPI.dll\" /tlb /codebase";
                        String cmd2 = "c:\\Windows\\Microsoft.NET\\Framework64\\v4.0.30319\\regasm.exe \"" + path + "\\BrabeTraAPI.dll\" /tlb /codebase";
                        // Both commands always run, even when the first reports failure, because
                        // each result is stored before the combined check.
                        s1 = util.fxCMD(cmd1, true);
                        s2 = util.fxCMD(cmd2, true);
                    }
                }
                return s1 && s2;

                
            }
            else { return false; }
        }

        public static bool DeletaRegistroBrabeTraAPI()
        {
            try
            {
                // Opens the TypeLib node writable, which the DeleteSubKeyTree call below needs.
                // Without administrator rights this open throws, and the method returns false.
                using (RegistryKey typeLibParent = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Classes\TypeLib", true))
                {
                    if (typeLibParent != null)
                    {
                        using (RegistryKey targetKey = typeLibParent.OpenSubKey("{2E25075E-EDAE-4F0F-9714-2F3B1BE46BC1}"))
                        {
                            if (targetKey != null)
                            {
                                typeLibParent.DeleteSubKeyTree("{2E25075E-EDAE-4F0F-9714-2F3B1BE46BC1}");
                                Console.WriteLine("A chave SOFTWARE\\WOW6432Node\\Classes\\TypeLib\\{2E25075E-EDAE-4F0F-9714-2F3B1BE46BC1} foi deletada com sucesso.");
                            }
                            else
                            {
                                Console.WriteLine("A chave SOFTWARE\\WOW6432Node\\Classes\\TypeLib\\{2E25075E-EDAE-4F0F-9714-2F3B1BE46BC1} não foi encontrada.");
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine("O caminho pai não foi encontrado.");
                    }
                }
                // A missing parent or a missing key still returns true, because the caller only
                // needs the key to be absent afterwards.
                return true;
            }
            catch (SecurityException)
            {
                Console.WriteLine("Erro de permissão: A aplicação precisa ser executada como Administrador.");
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ocorreu um erro ao tentar deletar a chave do registro: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true only while the fixed TypeLib key is present. Any exception, including a
        /// refused writable open, yields false, the same result as an absent key.
        /// </summary>
        public static bool VerificaRegistroBrabeTraAPI()
        {
            try
            {
                using (RegistryKey typeLibParent = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Classes\TypeLib", true))
                {
                    if (typeLibParent != null)
                    {
                        using (RegistryKey targetKey = typeLibParent.OpenSubKey("{2E25075E-EDAE-4F0F-9714-2F3B1BE46BC1}"))
                        {
                            if (targetKey != null)
                            {

                                return true;

                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }












        /// <summary>
        /// Runs regsvr32 with /s, so no dialog appears, and returns true only when it exits with
        /// code 0.
        /// </summary>
        public static bool RegistrarDLL(string dllPath)
        {
            try
            {
                if (!File.Exists(dllPath))
                {
                    util.fxLista(dllPath + " não encontrada.");
                    // This exception is caught by the handler below, so a missing file ends in a
                    // false result after the util.fxLista call rather than propagating.
                    throw new FileNotFoundException("A DLL especificada não foi encontrada em " + dllPath + ".", dllPath);
                }

                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "regsvr32.exe",
                    Arguments = "/s \"" + dllPath + "\"",
                    CreateNoWindow = true,
                    UseShellExecute = false
                };

                using (Process process = Process.Start(startInfo))
                {
                    // Blocks until regsvr32 ends, because ExitCode is only readable once the
                    // process has exited.
                    process.WaitForExit();
                    return (process.ExitCode == 0); // Retorna true se o processo terminar com sucesso (código de saída 0)
                }
            }
            catch (Exception)
            {
                return false; // Retorna false em caso de exceção
            }
        }
    }
}
