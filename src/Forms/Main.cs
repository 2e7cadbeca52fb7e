/*
 * Holds the installer's main window. Folder paths typed into one text box go either to a
 * destination list or to a previous-version list. Each action button opens a modal progress dialog
 * and passes it a package name, the destination list and a numeric function code. Settings from
 * the application configuration and the option controls are exposed through static fields, so
 * other classes can read them without a form reference. The migrate button first rebuilds the
 * static migration list from the previous-version folders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace InstaladorBrabetraNovo.Forms
{
    public class Main : Form
    {
        public Main()
        {
            InitializeComponent();
            // These are copied after InitializeComponent, because the controls are null before it
            // runs. The static fields then point at this instance's controls, so a later Main
            // instance replaces them.
            _empresa = txtEmpresa;
            _checkboxAtalhos = chkAtalhos;
            _fechar = chkFechar;
            _uninfe = chkUninfe;
            _deslogar = chkDeslogar;
        }
        public static string _ftpBasePath = ConfigurationManager.AppSettings["ftpBasePath"];
        public static string _ftpUser = ConfigurationManager.AppSettings["ftpUser"];
        public static string _ftpPass = ConfigurationManager.AppSettings["ftpPass"];
        public static string _ftpHostKey = ConfigurationManager.AppSettings["ftpHostKey"];
        /// <summary>
        /// A missing teste key gives null, which Convert.ToBoolean turns into false.
        /// </summary>
        public static bool _teste = Convert.ToBoolean(ConfigurationManager.AppSettings["teste"]);
        public static TextBox _empresa;
        public static CheckBox _checkboxAtalhos;
        public static CheckBox _fechar;
        public static CheckBox _uninfe;
        public static CheckBox _deslogar;
        public static List<migraModel> _listaMigra = new List<migraModel>();
        public class migraModel
        {
            public string empresa { get; set; }
            public string path { get; set; }
        }
        private void fxAdicionaPasta(ListBox lista)
        {
            // Blank or whitespace-only text is ignored, but the same folder can be added more than
            // once.
            if (txtPasta.Text.Trim() != "")
            {
                lista.Items.Add(txtPasta.Text.Trim());
            }
        }
        private void btnAdicionarDestino_Click(object sender, EventArgs e)
        {
            fxAdicionaPasta(lstDestino);
        }
        private void btnAdicionarAnterior_Click(object sender, EventArgs e)
        {
            fxAdicionaPasta(lstAnterior);
        }
        private void btnRemover_Click(object sender, EventArgs e)
        {
            foreach (ListBox lista in new[] { lstDestino, lstAnterior })
            {
                // Removes the first selected item until none are left, because each removal
                // changes SelectedItems. One click clears the selection from both lists.
                while (lista.SelectedItems.Count > 0)
                {
                    lista.Items.Remove(lista.SelectedItems[0]);
                }
            }
        }
        private void fxProgresso(string arquivo, byte funcao)
        {
            // ShowDialog blocks this form until the progress window closes.
            new Progresso(arquivo, arquivo, lstDestino, funcao).ShowDialog();
        }
        private void btnAtualizar_Click(object sender, EventArgs e)
        {
            fxProgresso("brabetra.zip", 1);
        }
        private void btnInstalar_Click(object sender, EventArgs e)
        {
            fxProgresso("instalador.zip", 2);
        }
        private void btnMigrar_Click(object sender, EventArgs e)
        {
            // Uma empresa por pasta da versão anterior, com o nome da última pasta
            _listaMigra = new List<migraModel>();
            foreach (string pasta in lstAnterior.Items)
            {
                // Trailing separators are trimmed first, because GetFileName returns no name for a
                // path that ends in one. For example, C:\Antigo\E1\ becomes C:\Antigo\E1 and gives
                // E1.
                _listaMigra.Add(new migraModel { path = pasta, empresa = Path.GetFileName(pasta.TrimEnd('\\', '/')) });
            }
            fxProgresso("brabetra.zip", 3);
        }
        private void btnAPI_Click(object sender, EventArgs e)
        {
            fxProgresso("InstaladorAPINovo.zip", 4);
        }
        private void btnAccess_Click(object sender, EventArgs e)
        {
            // The combo box is a DropDownList, so the text is one of the six listed versions, or
            // empty when nothing was chosen.
            fxProgresso(cmbVersao.Text, 5);
        }

        private Label lblPasta;
        private TextBox txtPasta;
        private Button btnAdicionarDestino;
        private Button btnAdicionarAnterior;
        private Button btnRemover;
        private Label lblDestino;
        private ListBox lstDestino;
        private Label lblAnterior;
        private ListBox lstAnterior;
        private Label lblEmpresa;
        private TextBox txtEmpresa;
        private CheckBox chkAtalhos;
        private CheckBox chkFechar;
        private CheckBox chkUninfe;
        private CheckBox chkDeslogar;
        private Label lblVersao;
        private ComboBox cmbVersao;
        private Button btnAtualizar;
        private Button btnInstalar;
        private Button btnMigrar;
        private Button btnAPI;
        private Button btnAccess;
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblPasta = new Label();
            this.txtPasta = new TextBox();
            this.btnAdicionarDestino = new Button();
            this.btnAdicionarAnterior = new Button();
            this.btnRemover = new Button();
            this.lblDestino = new Label();
            this.lstDestino = new ListBox();
            this.lblAnterior = new Label();
            this.lstAnterior = new ListBox();
            this.lblEmpresa = new Label();
            this.txtEmpresa = new TextBox();
            this.chkAtalhos = new CheckBox();
            this.chkFechar = new CheckBox();
            this.chkUninfe = new CheckBox();
            this.chkDeslogar = new CheckBox();
            this.lblVersao = new Label();
            this.cmbVersao = new ComboBox();
            this.btnAtualizar = new Button();
            this.btnInstalar = new Button();
            this.btnMigrar = new Button();
            this.btnAPI = new Button();
            this.btnAccess = new Button();
            this.SuspendLayout();
            // 
            // pasta
            // 
            this.lblPasta.Location = new Point(12, 15);
            this.lblPasta.Size = new Size(50, 13);
            this.lblPasta.Text = "Pasta:";
            this.txtPasta.Location = new Point(68, 12);
            this.txtPasta.Size = new Size(540, 20);
            this.btnAdicionarDestino.Location = new Point(68, 38);
            this.btnAdicionarDestino.Size = new Size(130, 23);
            this.btnAdicionarDestino.Text = "Adicionar destino";
            this.btnAdicionarDestino.Click += new EventHandler(this.btnAdicionarDestino_Click);
            this.btnAdicionarAnterior.Location = new Point(204, 38);
            this.btnAdicionarAnterior.Size = new Size(170, 23);
            this.btnAdicionarAnterior.Text = "Adicionar versão anterior";
            this.btnAdicionarAnterior.Click += new EventHandler(this.btnAdicionarAnterior_Click);
            this.btnRemover.Location = new Point(380, 38);
            this.btnRemover.Size = new Size(90, 23);
            this.btnRemover.Text = "Remover";
            this.btnRemover.Click += new EventHandler(this.btnRemover_Click);
            // 
            // listas
            // 
            this.lblDestino.Location = new Point(12, 72);
            this.lblDestino.Size = new Size(290, 13);
            this.lblDestino.Text = "Destino:";
            this.lstDestino.Location = new Point(12, 90);
            this.lstDestino.Size = new Size(290, 121);
            this.lstDestino.SelectionMode = SelectionMode.MultiExtended;
            this.lblAnterior.Location = new Point(318, 72);
            this.lblAnterior.Size = new Size(290, 13);
            this.lblAnterior.Text = "Versão anterior:";
            this.lstAnterior.Location = new Point(318, 90);
            this.lstAnterior.Size = new Size(290, 121);
            this.lstAnterior.SelectionMode = SelectionMode.MultiExtended;
            // 
            // opções
            // 
            this.lblEmpresa.Location = new Point(12, 227);
            this.lblEmpresa.Size = new Size(60, 13);
            this.lblEmpresa.Text = "Empresa:";
            this.txtEmpresa.Location = new Point(78, 224);
            this.txtEmpresa.Size = new Size(224, 20);
            this.lblVersao.Location = new Point(318, 227);
            this.lblVersao.Size = new Size(150, 13);
            this.lblVersao.Text = "Access Database Engine:";
            this.cmbVersao.Location = new Point(474, 224);
            this.cmbVersao.Size = new Size(134, 21);
            this.cmbVersao.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbVersao.Items.AddRange(new object[] { "2010", "2010_32", "2010_64", "2016", "2016_32", "2016_64" });
            this.chkAtalhos.Location = new Point(12, 256);
            this.chkAtalhos.Size = new Size(140, 17);
            this.chkAtalhos.Text = "Criar atalhos";
            this.chkFechar.Location = new Point(158, 256);
            this.chkFechar.Size = new Size(140, 17);
            this.chkFechar.Text = "Fechar ao concluir";
            this.chkUninfe.Location = new Point(318, 256);
            this.chkUninfe.Size = new Size(140, 17);
            this.chkUninfe.Text = "Reiniciar UniNFe";
            this.chkDeslogar.Location = new Point(464, 256);
            this.chkDeslogar.Size = new Size(144, 17);
            this.chkDeslogar.Text = "Deslogar usuários";
            // 
            // funções
            // 
            this.btnAtualizar.Location = new Point(12, 290);
            this.btnAtualizar.Size = new Size(90, 30);
            this.btnAtualizar.Text = "Atualizar";
            this.btnAtualizar.Click += new EventHandler(this.btnAtualizar_Click);
            this.btnInstalar.Location = new Point(108, 290);
            this.btnInstalar.Size = new Size(90, 30);
            this.btnInstalar.Text = "Instalar";
            this.btnInstalar.Click += new EventHandler(this.btnInstalar_Click);
            this.btnMigrar.Location = new Point(204, 290);
            this.btnMigrar.Size = new Size(90, 30);
            this.btnMigrar.Text = "Migrar";
            this.btnMigrar.Click += new EventHandler(this.btnMigrar_Click);
            this.btnAPI.Location = new Point(300, 290);
            this.btnAPI.Size = new Size(120, 30);
            this.btnAPI.Text = "Instalador da API";
            this.btnAPI.Click += new EventHandler(this.btnAPI_Click);
            this.btnAccess.Location = new Point(426, 290);
            this.btnAccess.Size = new Size(182, 30);
            this.btnAccess.Text = "Instalar Access Database Engine";
            this.btnAccess.Click += new EventHandler(this.btnAccess_Click);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(620, 332);
            this.Controls.AddRange(new Control[] {
                this.lblPasta, this.txtPasta, this.btnAdicionarDestino, this.btnAdicionarAnterior, this.btnRemover,
                this.lblDestino, this.lstDestino, this.lblAnterior, this.lstAnterior, this.lblEmpresa, this.txtEmpresa,
                this.lblVersao, this.cmbVersao, this.chkAtalhos, this.chkFechar, this.chkUninfe, this.chkDeslogar,
                this.btnAtualizar, this.btnInstalar, this.btnMigrar, this.btnAPI, this.btnAccess });
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Main";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Instalador BrabeTra";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
