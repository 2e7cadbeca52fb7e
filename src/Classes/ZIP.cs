using System;
using System.IO;
using System.IO.Compression;

namespace InstaladorBrabetraNovo.Classes
{
    public class ZIP
    {
        /// <summary>
        /// Extracts every entry of arquivo under destino, keeping its folders and overwriting
        /// files that exist; false with the error in the details list.
        /// </summary>
        public static bool fxExtrair(string arquivo, string destino)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(arquivo))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        string caminho = Path.Combine(destino, entry.FullName);
                        if (entry.Name == "")
                        {
                            Directory.CreateDirectory(caminho);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(caminho));
                        entry.ExtractToFile(caminho, true);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                util.fxLista("Erro ao extrair " + arquivo + ": " + ex.Message);
                return false;
            }
        }
    }
}
