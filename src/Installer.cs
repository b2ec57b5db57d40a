using System;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;

namespace ScoreSender
{
    /// <summary>
    /// Classe di installazione
    /// </summary>
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Costruttore predefinito
        /// </summary>
        public Installer()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Distrugge i componenti utilizzati
        /// </summary>
        /// <param name="disposing">Esegue la funzione.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Runs after install: removes any per-user config.ini left in the roaming profile, then
        /// starts the installed program.
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            // A missing, locked or unreadable file must not fail the install, so every error from
            // the delete is ignored.
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ScoreSender\\config.ini";
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch
            {

            }
            

            // The exe path comes from the directory of the installer assembly; the working
            // directory is set to the same folder so relative paths resolve beside the exe.
            Process p= new Process();
            p.StartInfo.FileName = Path.GetDirectoryName(Context.Parameters["AssemblyPath"]) + "\\ScoreSender.exe";
            p.StartInfo.WorkingDirectory = Path.GetDirectoryName(Context.Parameters["AssemblyPath"]);
            p.Start();
        }
        #region Codice generato da Progettazione componenti
        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
