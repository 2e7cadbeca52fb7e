/*
 * Describes the installation layout. fxFicheiros returns the table that pairs each source with a
 * destination relative to the install root. fxDiretorios builds the folder tree under a given
 * root. Shared items go beneath Config, while per-company items go beneath a folder named by the
 * empresa argument. fxDiretorios builds absolute paths from destino and empresa and hands them to
 * fxCriaDiretorios, which creates each folder that does not yet exist.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace InstaladorBrabetraNovo
{
    public class ficheiros
    {
        /// <summary>
        /// One copy entry holds origem, the source path, and destino, the path relative to the
        /// install root. In the table, every flag 1 entry names a file with an extension, and every
        /// flag 0 entry has no extension.
        /// </summary>
        public class itens
        {
            public string origem { get; set; }
            public string destino { get; set; }
            public byte flag { get; set; }
        }

        /// <summary>
        /// Builds a fresh list on each call and prefixes empresa to per-company destinations, so
        /// for empresa Loja the database lands at Loja\ANO\db.accdb. Two sources map to two
        /// destinations each. LOG\logo.jpg goes to both LOG and DOC, and \SYS\API goes to both
        /// SYS\API and API under the company folder.
        /// </summary>
        public static List<itens> fxFicheiros(String empresa)
        {
            List<itens> ficheiros = new List<itens>()
            {
                new itens(){ origem = @"ANX", destino = @"Config\ANX", flag= 0 },
                new itens(){ origem = @"\SYS\DLL\AccessImagine.ocx", destino = @"Config\DLL\AccessImagine.ocx", flag= 1 },
                new itens(){ origem = @"\SYS\DLL\AccessImagine64.ocx", destino = @"Config\DLL\AccessImagine64.ocx", flag= 1 },
                new itens(){ origem = @"\SYS\API\BrabeTraAPI.dll", destino = @"Config\DLL\BrabeTraAPI.dll", flag= 1 },
                new itens(){ origem = @"Programas", destino = @"Config\SYS\Programas", flag= 0 },
                new itens(){ origem = @"\SYS\cp.accdb", destino = @"Config\SYS\cp.accdb", flag= 1 },
                new itens(){ origem = @"\SYS\ean13.ttf", destino = @"Config\SYS\ean13.ttf", flag= 1 },
                new itens(){ origem = @"\SYS\word.accde", destino = @"Config\SYS\word.accde", flag= 1 },
                new itens(){ origem = @"\SYS\excel.accde", destino = @"Config\SYS\excel.accde", flag= 1 },
                new itens(){ origem = @"\SYS\icon.ico", destino = @"Config\SYS\icon.ico", flag= 1 },
                new itens(){ origem = @"ANO\db.accdb", destino = empresa + @"\ANO\db.accdb", flag= 1 },
                new itens(){ origem = @"\SYS\API", destino = empresa + @"\SYS\API", flag= 0 },
                new itens(){ origem = @"brabetra.accde", destino = empresa + @"\brabetra.accde", flag= 1 },
                new itens(){ origem = @"DOC", destino = empresa + @"\DOC", flag= 0 },
                new itens(){ origem = @"LOG", destino = empresa + @"\LOG", flag= 0 },
                new itens(){ origem = @"LOG\logo.jpg", destino = empresa + @"\LOG\logo.jpg", flag= 1 },
                new itens(){ origem = @"LOG\logo.jpg", destino = empresa + @"\DOC\logo.jpg", flag= 1 },
                new itens(){ origem = @"MOV", destino = empresa + @"\MOV", flag= 0 },
                new itens(){ origem = @"NFe", destino = empresa + @"\NFe", flag= 0 },
                new itens(){ origem = @"NFSe", destino = empresa + @"\NFSe", flag= 0 },
                new itens(){ origem = @"REM", destino = empresa + @"\REM", flag= 0 },
                new itens(){ origem = @"RET", destino = empresa + @"\RET", flag= 0 },
                new itens(){ origem = @"\SYS\API", destino = empresa + @"\API", flag= 0 }
            };
            return ficheiros;
        }
        /// <summary>
        /// Combines the root with each folder, so destino C:\App and empresa Loja give paths such
        /// as C:\App\Config\DLL and C:\App\Loja\NFe\MDFe.
        /// </summary>
        public static void fxDiretorios(String destino, String empresa)
        {
            List<String> list = new List<String>();
            list.Add(destino + "\\Config\\ANX");
            list.Add(destino + "\\Config\\Backup");
            list.Add(destino + "\\Config\\Backup_Versao");
            list.Add(destino + "\\Config\\BKX");
            list.Add(destino + "\\Config\\DLL");
            list.Add(destino + "\\Config\\TMP");
            list.Add(destino + "\\Config\\SYS");
            list.Add(destino + "\\" + empresa + "\\API");
            list.Add(destino + "\\" + empresa + "\\ANO");
            list.Add(destino + "\\" + empresa + "\\DOC");
            list.Add(destino + "\\" + empresa + "\\MOV");
            list.Add(destino + "\\" + empresa + "\\NFe");
            list.Add(destino + "\\" + empresa + "\\NFSe");
            list.Add(destino + "\\" + empresa + "\\REM");
            list.Add(destino + "\\" + empresa + "\\RET");
            // The nested folders come after NFe in the list, though Directory.CreateDirectory also
            // creates any missing parent folders by itself.
            list.Add(destino + "\\" + empresa + "\\NFe\\MDFe");
            list.Add(destino + "\\" + empresa + "\\NFe\\Cte");

            fxCriaDiretorios(list);
        }

        /// <summary>
        /// Skips folders that already exist. One try block wraps the whole loop, so the first
        /// failure stops creation of the remaining folders and only that message reaches
        /// util.fxLog.
        /// </summary>
        static private void fxCriaDiretorios(List<String> path)
        {
            try
            {
                foreach (String dirs in path)
                {
                    if (!Directory.Exists(dirs))
                    {
                        Directory.CreateDirectory(dirs);
                    }
                }
            }
            catch (Exception ex) { util.fxLog(ex.Message); };
        }
    }
}
