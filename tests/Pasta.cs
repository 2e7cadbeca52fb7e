using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The code keeps its state in statics (Progresso._listBox, c:\temp\BrabeTra, the registry): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstaladorBrabetraNovo.Tests
{
    /// <summary>
    /// A scratch folder for each test, and the details list the code logs to.
    /// </summary>
    public abstract class Pasta : IDisposable
    {
        protected readonly string raiz = Path.Combine(Path.GetTempPath(), "brabetra-" + Guid.NewGuid().ToString("N"));

        protected Pasta()
        {
            Directory.CreateDirectory(raiz);
            Progresso._listBox = new ListBox();
            Progresso._lblBaixando = new Label();
        }

        public virtual void Dispose()
        {
            Directory.Delete(raiz, true);
        }
    }
}
