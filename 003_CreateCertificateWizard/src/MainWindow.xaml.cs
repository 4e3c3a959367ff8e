/*
 * WPF wizard that either generates a self-signed RSA root certificate or takes existing root
 * files, and then issues child certificates signed by that root, writing PEM, DER and PFX files
 * into a working directory. Progress is kept in fields of this window and persisted as element
 * values in an XML file through CertificateCreatorConfiguration. The constructor therefore has to
 * point that class at the working directory, copy in the template files and only then read the
 * values back. Page1 picks the folder and the root mode, Page2 generates a root, Page3 registers
 * imported root files, Page4 issues child certificates and Page5 offers viewing and export.
 * Wizard_OnNext and CheckIfRootCertificateExists decide whether Page1 leads to Page2, Page3 or
 * straight to Page4. Child generation depends on CertificateNumberStr,
 * ChildCertificateCurrentNumberStr and the imported-file fields, which come from the earlier pages
 * or from the configuration file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using log4net;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Tls;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Core;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Utilities.Net;

namespace CreateCertificateWizard
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(MainWindow));
        /// <summary>
        /// Signature algorithm name used for both the self-signed root and the children signed with
        /// the root key.
        /// </summary>
        private const string SignatureAlgorithm = "SHA256WithRSAEncryption";
        /// <summary>
        /// Algorithm name passed to SecureRandom.GetInstance for the generator used in PEM key
        /// encryption and the PKCS#8 salt.
        /// </summary>
        private const string SecureRandomAlgorithm = "SHA1PRNG";
        /// <summary>
        /// Fixed bytes fed to that generator's SetSeed before it is used.
        /// </summary>
        private readonly byte[] _seed = System.Text.Encoding.ASCII.GetBytes("create sertificate");
        /// <summary>
        /// Set when Next is pressed on Page4 and consumed by Page5_Loaded, so the completion
        /// message and the directory view appear once per arrival from Page4.
        /// </summary>
        private bool isPage5Focused;
        /// <summary>
        /// Random number chosen when a root is generated or imported. It is embedded in the root
        /// file names (cacert_N, caKey_N), in the root common name and in every child name, and it
        /// is persisted under certificate_number.
        /// </summary>
        private string CertificateNumberStr;
        /// <summary>
        /// Count of children issued under the current root, kept as text and persisted under
        /// child_certificate_current_number. A blank or non-numeric value counts as 0 when the next
        /// child is made.
        /// </summary>
        private string ChildCertificateCurrentNumberStr;
        /// <summary>
        /// Child files are named childcert_&lt;root number&gt;_&lt;child number&gt; plus an
        /// extension.
        /// </summary>
        private const string ChildCertificateNamePrefix = "childcert";

		/// <summary>
		/// Generated root certificate files are named cacert_&lt;root number&gt; plus .pem, .der or
		/// .pfx; child generation rebuilds this name to find the root certificate.
		/// </summary>
		private const string RootCertificateNamePrefix = "cacert";
		/// <summary>
		/// Generated root private key files are named caKey_&lt;root number&gt;.pem or .der; child
		/// generation rebuilds the .pem name to find the root key.
		/// </summary>
		private const string RootCertPrivatKeyNamePrefix = "caKey";
        public const string InitialCertificateFolder = "Certificate";
        /// <summary>
        /// The following constants are element names in the XML configuration file, read and
        /// written through GetNodeValue and SetNodeValue.
        /// </summary>
        private const string WorkingDirectoryConst = "working_directory";
        private const string CertificateNumberConst = "certificate_number";
        private const string RootCertificateFileConst = "root_certificate_file";
        private const string ChildCertificateCurrentNumberConst = "child_certificate_current_number";
        private const string IsRootCertificateImportedConst = "is_root_certificate_imported";
        private const string ImportedRootCertificateFileConst = "imported_root_certificate_file";
        private const string ImportedRootCertificatePrivateKeyFileConst = "imported_root_certificate_private_key_file";
        /// <summary>
        /// File name, relative to WorkingDirectory, of the generated root .pfx;
        /// CheckIfRootCertificateExists tests for this file in the self-signed mode.
        /// </summary>
        public string RootCertificateFile;
        public string RootCertificateFullName;
        public string RootCertificateStorageDomainName;
        public string WorkingDirectory;
        public bool IsRootCertificateImported;
        /// <summary>
        /// Names without path, lower-cased, of the imported root certificate and key. Child
        /// generation opens them inside WorkingDirectory and picks PEM or DER parsing by extension.
        /// </summary>
        public string ImportedRootCertificateFile;
        public string ImportedRootCertificatePrivateKeyFile;
        

        /// <summary>
        /// Construction order matters here. The default working directory, Documents\Certificate,
        /// has to be set before ConfigurationFilePath is pointed into it. The template files have
        /// to be copied before anything is read from them. Only after that does
        /// DisplayUtilityConfigurationFile replace WorkingDirectory with a stored working_directory
        /// value, when one is present.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            TxtWorkingDirectory.Text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), InitialCertificateFolder);
            WorkingDirectory = TxtWorkingDirectory.Text;
            CertificateCreatorConfiguration.ConfigurationFilePath = Path.Combine(WorkingDirectory, System.Configuration.ConfigurationManager.AppSettings["ConfigurationFile"]);
            CreateInitialUtiliteConfigurationFile();
            DisplayUtilityConfigurationFile();
            // These handlers are attached in code. Page focus handlers move keyboard focus to the
            // first useful control of each page when it loads.
            BtnChangeWorkingDirectory.Click += new RoutedEventHandler(BtnChangeWorkingDirectory_Click);
            RbtnCreateSelfSignedRootCert.Checked += new RoutedEventHandler(RbtnCreateSelfSignedRootCert_Checked);
            RbtnImportExistingRootCert.Checked += new RoutedEventHandler(RbtnImportExistingRootCert_Checked);
            Page1.Loaded += new RoutedEventHandler(Page1_Loaded);
            Page2.Loaded += new RoutedEventHandler(Page2_Loaded);
            Page3.Loaded += new RoutedEventHandler(Page3_Loaded);
            Page4.Loaded += new RoutedEventHandler(Page4_Loaded);
            Page5.Loaded += new RoutedEventHandler(Page5_Loaded);
            WizardCtrl.Help += new RoutedEventHandler(WizardCtrl_Help);
            // The button captions below are set in Russian, the language of all messages in this
            // window.
            WizardCtrl.Finish += WizardCtrl_Finish;
            WizardCtrl.HelpButtonContent = "Помощь";
            WizardCtrl.CancelButtonContent = "Отмена";
            WizardCtrl.BackButtonContent = "Назад";
            WizardCtrl.NextButtonContent = "Далее";
            WizardCtrl.FinishButtonContent = "Финиш";
        }

        void Page1_Loaded(object sender, RoutedEventArgs e)
        {
            BtnChangeWorkingDirectory.Focus();
        }

        void Page2_Loaded(object sender, RoutedEventArgs e)
        {
            TxtCertificateName.Focus();
        }

        void Page3_Loaded(object sender, RoutedEventArgs e)
        {
            BtnImportExistingRootCertificate.Focus();
        }

        void Page4_Loaded(object sender, RoutedEventArgs e)
        {
            TxtChildCertificateName.Focus();
        }

        /// <summary>
        /// IsChecked is nullable, so the ReadMe is shown only for an explicit true. DisplayReadMe
        /// blocks until Notepad closes, and only then does the window close.
        /// </summary>
        void WizardCtrl_Finish(object sender, CancelRoutedEventArgs e)
        {
            if (CheckBoxShowReadMe.IsChecked.HasValue)
            {
                if (CheckBoxShowReadMe.IsChecked.Value)
                {
                    DisplayReadMe();
                }
            }
            Close();
        }

        /// <summary>
        /// Opens the ReadMe in Notepad. The argument is the bare file name from AppSettings,
        /// resolved against WorkingDirectory, so Notepad opens the copy placed there by
        /// CreateInitialUtiliteConfigurationFile. WaitForExit keeps the UI thread waiting until
        /// Notepad is closed.
        /// </summary>
        void DisplayReadMe()
        {
            var process = new Process();
            try
            {
                process.StartInfo.WorkingDirectory = WorkingDirectory;
                process.StartInfo.FileName = "notepad.exe";
                process.StartInfo.Arguments = System.Configuration.ConfigurationManager.AppSettings["ReadMeFile"];
                process.StartInfo.UseShellExecute = true;
                if (process.Start())
                {
                    process.WaitForExit();
                }

            }
            catch (Exception ex)
            {
                const string message = "В процессе чтения ReadMe.txt: \r\n{0}\r\nОбратитесь к Администратору сервера.";
                const string caption = "Чтение ReadMe.txt завершилось ошибкой";
                string text = string.Format(message, ex.Message);
                System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);

                _log.Error(text, ex);
            }
            finally
            {
                // In the finally block, a Notepad process that is still running is killed before
                // the Process object is released.
                if (!process.HasExited)
                {
                    process.Kill();
                }
                process.Close();
            }

        }

        void WizardCtrl_Help(object sender, RoutedEventArgs e)
        {
            this.DisplayReadMe();
        }

        /// <summary>
        /// Loaded can fire more than once for a page, so the flag limits the completion message and
        /// the working-directory dialog to the first load after Next on Page4; it is cleared
        /// afterwards.
        /// </summary>
        void Page5_Loaded(object sender, RoutedEventArgs e)
        {
            if (isPage5Focused)
            {
                BtnCopyWholeWorkingDirectory.Focus();
                const string message = "Сертификат успешно создан.\r\nСейчас будет открыта рабочая директория, содержащая все файлы\r\nсертификата,а также файлы ReadMe.txt и CertificateCreatorConfig.xml.\r\nКопирование рабочей директории вцелом и просмотр ReadMe.txt возможны на следующей странице ";
                const string caption = "Создание сертификата закончено";
                System.Windows.MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                DisplayWorkingDirectory();
                isPage5Focused = false;

            }
           
        }

        /// <summary>
        /// The radio buttons are cleared against each other by hand, Next is enabled, and Page3
        /// (import) becomes the default next page. On Next, CheckIfRootCertificateExists may still
        /// redirect to Page4.
        /// </summary>
        private void RbtnImportExistingRootCert_Checked(object sender, RoutedEventArgs e)
        {
            RbtnCreateSelfSignedRootCert.IsChecked = false;
            AnalyzePage1State();
            Page1.NextPage = Page3;
        }

        /// <summary>
        /// Mirror of the import handler: it selects Page2, where a new self-signed root is
        /// generated.
        /// </summary>
        private void RbtnCreateSelfSignedRootCert_Checked(object sender, RoutedEventArgs e)
        {
            RbtnImportExistingRootCert.IsChecked = false;
            AnalyzePage1State();
            Page1.NextPage = Page2;
        }

        /// <summary>
        /// On OK, both configuration paths move into the chosen folder, the template files are
        /// copied there if missing, and the folder is recorded in that folder's configuration.
        /// DisplayUtilityConfigurationFile runs even when the dialog is cancelled. It reloads every
        /// field from whichever configuration file is current, so choosing a folder that already
        /// holds a configuration picks up its root state.
        /// </summary>
        private void BtnChangeWorkingDirectory_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new FolderBrowserDialog())
            {
                fbd.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                fbd.ShowNewFolderButton = true;
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    WorkingDirectory = fbd.SelectedPath;
					CertificateCreatorConfiguration.ConfigurationFilePath = Path.Combine(WorkingDirectory, System.Configuration.ConfigurationManager.AppSettings["ConfigurationFile"]);
					CertificateCreatorConfiguration.ReadMeFilePath = Path.Combine(WorkingDirectory, System.Configuration.ConfigurationManager.AppSettings["ReadMeFile"]);

					CreateInitialUtiliteConfigurationFile();
                    TxtWorkingDirectory.Text = WorkingDirectory;
                    CertificateCreatorConfiguration.SetNodeValue(WorkingDirectoryConst, WorkingDirectory);

                }
            }
            DisplayUtilityConfigurationFile();
        }

        /// <summary>
        /// Every GetNodeValue call reloads the XML file, and a missing element shows an error box
        /// and yields null. A blank working_directory falls back to the text box value. The import
        /// flag changes only when its node is non-blank, and text that Boolean.TryParse rejects
        /// becomes false.
        /// </summary>
        private void DisplayUtilityConfigurationFile()
        {
            _log.Info("DisplayUtilityConfigurationFile()");
            WorkingDirectory = CertificateCreatorConfiguration.GetNodeValue(WorkingDirectoryConst);
            if (!String.IsNullOrWhiteSpace(WorkingDirectory))
            {
                TxtWorkingDirectory.Text = WorkingDirectory;
            }
            else
            {
                WorkingDirectory = TxtWorkingDirectory.Text;
            }
            string nodeValue = CertificateCreatorConfiguration.GetNodeValue(CertificateNumberConst);
            CertificateNumberStr = nodeValue;
            nodeValue = CertificateCreatorConfiguration.GetNodeValue(RootCertificateFileConst);
            RootCertificateFile = nodeValue;
          
            nodeValue = CertificateCreatorConfiguration.GetNodeValue(ChildCertificateCurrentNumberConst);
            ChildCertificateCurrentNumberStr = nodeValue;
            nodeValue = CertificateCreatorConfiguration.GetNodeValue(IsRootCertificateImportedConst);
            if (!String.IsNullOrWhiteSpace(nodeValue))
            {
                bool boolValue = false;
                Boolean.TryParse(nodeValue, out boolValue);
                IsRootCertificateImported = boolValue;
            }
            nodeValue = CertificateCreatorConfiguration.GetNodeValue(ImportedRootCertificateFileConst);
            ImportedRootCertificateFile = nodeValue;
            nodeValue = CertificateCreatorConfiguration.GetNodeValue(ImportedRootCertificatePrivateKeyFileConst);
            ImportedRootCertificatePrivateKeyFile = nodeValue;
        }

        /// <summary>
        /// Copies the template configuration and ReadMe from the executable's folder into the
        /// working directory, each only when its file is absent, so existing state is never
        /// overwritten. The folder is created first when needed. The target paths come from
        /// CertificateCreatorConfiguration while the folder comes from WorkingDirectory; the
        /// constructor and the change handler set both to the same place before calling this.
        /// </summary>
        private void CreateInitialUtiliteConfigurationFile()
        {
            string confFile = CertificateCreatorConfiguration.ConfigurationFilePath;
            string readMeFile = CertificateCreatorConfiguration.ReadMeFilePath;
            if (!File.Exists(confFile))
            {
                _log.Info("create a new CertificateCreatorConfig.xml");
                string assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string origConfigFile = Path.Combine(assemblyLocation, System.Configuration.ConfigurationManager.AppSettings["ConfigurationFile"]);

                try
                {
                    string initialCertificateFolderPath = WorkingDirectory;

                    if (!Directory.Exists(initialCertificateFolderPath))
                    {
                        // File.Copy without an overwrite flag is used, and the File.Exists check
                        // above guarantees the target does not yet exist.
                        if(Directory.CreateDirectory(initialCertificateFolderPath).Exists)
                        {
                            File.Copy(origConfigFile, confFile);
                        }
                    }
                    else
                    {
                        
						File.Copy(origConfigFile, confFile);
					}
                   
                }
                catch (Exception ex)
                {
                    const string message = "Ошибка создания начального файла конфигурации: \r\n{0}\r\nОбратитесь к Администратору сервера";
                    const string caption = "Создание начального файла конфигурации завершилось ошибкой";

                    string txt = string.Format(message, ex.Message);

                    System.Windows.MessageBox.Show(txt, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    _log.Error(txt, ex);
                }

            }
			// The ReadMe copy is independent of the configuration copy, so a failure in one does
			// not prevent the other.
			if (!File.Exists(readMeFile))
			{
				_log.Info("create a new ReadMe.txt");
				string assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				string origReadMeFile = Path.Combine(assemblyLocation, System.Configuration.ConfigurationManager.AppSettings["ReadMeFile"]);

				try
				{
					string initialCertificateFolderPath = WorkingDirectory;

					if (!Directory.Exists(initialCertificateFolderPath))
					{
						if (Directory.CreateDirectory(initialCertificateFolderPath).Exists)
						{
							File.Copy(origReadMeFile, readMeFile);
						}
					}
					else
					{

						File.Copy(origReadMeFile, readMeFile);
					}

				}
				catch (Exception ex)
				{
					const string message = "Ошибка создания файла ReadMe.txt: \r\n{0}\r\nОбратитесь к Администратору сервера";
					const string caption = "Создание файла ReadMe.txt завершилось ошибкой";

					string txt = string.Format(message, ex.Message);

					System.Windows.MessageBox.Show(txt, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
					_log.Error(txt, ex);
				}

			}
		}

        /// <summary>
        /// On leaving Page1, the working directory is persisted and the next page is decided from
        /// the stored root files. The root button is re-enabled because a successful generation
        /// disables it. On leaving Page4, the flag is set that makes Page5 show its completion
        /// message.
        /// </summary>
        private void Wizard_OnNext(object sender, CancelRoutedEventArgs e)
        {
            switch (WizardCtrl.CurrentPage.Name)
            {
                case "Page1":
                    CertificateCreatorConfiguration.SetNodeValue(WorkingDirectoryConst, WorkingDirectory);
                    CheckIfRootCertificateExists();
                    BtnGenerateRootCertificate.IsEnabled = true;

                    break;
                case "Page2":
                case "Page3":
                    break;
                case "Page4":

                    Page5.Focus();
                    isPage5Focused = true;
                    
                    break;
                case "Page5":
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// In the self-signed mode this reads root_certificate_file (the generated .pfx name);
        /// otherwise it reads imported_root_certificate_file. With a blank value nothing changes,
        /// and Page1.NextPage keeps what the radio handler set.
        /// </summary>
        private void CheckIfRootCertificateExists()
        {
            string nodeValue = string.Empty;
            if (RbtnCreateSelfSignedRootCert.IsChecked.HasValue && RbtnCreateSelfSignedRootCert.IsChecked.Value)
            {
                nodeValue = CertificateCreatorConfiguration.GetNodeValue(RootCertificateFileConst);
            }
            else
            {
                nodeValue = CertificateCreatorConfiguration.GetNodeValue(ImportedRootCertificateFileConst);
            }
            if (!String.IsNullOrWhiteSpace(nodeValue))
            {
                // The stored name is relative to the working directory. Yes reuses the recorded
                // root and skips straight to Page4, where child generation uses the stored
                // certificate_number and file names.
                if (File.Exists(Path.Combine(WorkingDirectory, nodeValue)))
                {
                    string text = "В рабочей директории имеется готовый корневой сертификат "+nodeValue+".\r\nИспользовать этот корневой сертификат (Да) или создать новый (Нет)?";
                    string caption = "Использование существующего корневого сертификата";
                    MessageBoxResult result = System.Windows.MessageBox.Show(text, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    _log.Info(text);
                    _log.Info(result);
                    if (result == MessageBoxResult.Yes)
                    {
                        this.Page1.NextPage = Page4;  
                    }
                    // No routes by the radio choice and then forgets the recorded root, so the
                    // next page starts from empty state.
                    if (result == MessageBoxResult.No)
                    {
                        // IsChecked is nullable: only an explicit true goes to Page2, while false
                        // or null goes to Page3.
                        if (RbtnCreateSelfSignedRootCert.IsChecked.HasValue)
                        {
                            if (RbtnCreateSelfSignedRootCert.IsChecked.Value)
                            {
                                this.Page1.NextPage = Page2;
                            }
                            else
                            {
                                this.Page1.NextPage = Page3;
                            }
                        }
                        else
                        {
                            this.Page1.NextPage = Page3;
                        }
                        ClearOldRootCertificateFiles();
                    }
                }
                else
                {
                    // The name is recorded but the file is no longer in the working directory. The
                    // wizard routes as if nothing were stored and clears the stale entries.
                    if (RbtnCreateSelfSignedRootCert.IsChecked.HasValue)
                    {
                        if (RbtnCreateSelfSignedRootCert.IsChecked.Value)
                        {
                            this.Page1.NextPage = Page2;
                        }
                        else
                        {
                            this.Page1.NextPage = Page3;
                        }
                    }
                    else
                    {
                        this.Page1.NextPage = Page3;
                    }
                    ClearOldRootCertificateFiles();
                }

            }

        }


        /// <summary>
        /// Resets every root-related field and configuration node. It passes null for the name and
        /// number nodes and "false" for the import flag; the files already on disk are left in
        /// place.
        /// </summary>
        private void ClearOldRootCertificateFiles()
        {
            RootCertificateFile = null;
            RootCertificateFullName = null;
            RootCertificateStorageDomainName = null;
            CertificateNumberStr = null;
            ChildCertificateCurrentNumberStr = null;
            IsRootCertificateImported = false;
            ImportedRootCertificateFile = null;
            ImportedRootCertificatePrivateKeyFile = null;

            CertificateCreatorConfiguration.SetNodeValue(RootCertificateFileConst, null);
            CertificateCreatorConfiguration.SetNodeValue(CertificateNumberConst, null);
            CertificateCreatorConfiguration.SetNodeValue(ChildCertificateCurrentNumberConst, null);
            CertificateCreatorConfiguration.SetNodeValue(IsRootCertificateImportedConst, "false");
            CertificateCreatorConfiguration.SetNodeValue(ImportedRootCertificateFileConst, null);
            CertificateCreatorConfiguration.SetNodeValue(ImportedRootCertificatePrivateKeyFileConst, null);




        }
        /// <summary>
        /// Next on Page1 is allowed only while one of the two root options is explicitly checked.
        /// </summary>
        private void AnalyzePage1State()
        {
            Page1.CanSelectNextPage = (RbtnCreateSelfSignedRootCert.IsChecked.HasValue && RbtnCreateSelfSignedRootCert.IsChecked.Value) || (RbtnImportExistingRootCert.IsChecked.HasValue && RbtnImportExistingRootCert.IsChecked.Value);
        }

        /// <summary>
        /// Copies every selected file into the working directory under its own name, the text after
        /// the last backslash, overwriting files of the same name. The loop stops at the first
        /// failing copy and leaves earlier copies in place. Success enables the button that picks
        /// which copied file is the root certificate.
        /// </summary>
        private void BtnImportExistingRootCertificate_OnClick(object sender, RoutedEventArgs e)
        {
            _log.Info("ImportExistingRootCertificate");
            using (var fd = new OpenFileDialog())
            {
                fd.CheckFileExists = true;
                fd.CheckPathExists = true;
                fd.ReadOnlyChecked = true;
                fd.Multiselect = true;
                fd.AddExtension = true;
                fd.DefaultExt = ".pem";
                fd.Filter = "PEM (.pem)|*.pem|DER (*.der)|*.der|PFX (.pfx)|*.pfx|SRL (.srl)|*.srl|CER (.cer)|*.cer|All files (.*)|*.*";
                fd.FilterIndex = 1;

                fd.Title = "Импорт файлов существующего корневого сертификата";


                if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string[] fileNames = fd.FileNames;
                    try
                    {
                        foreach (string fileName in fileNames)
                        {
                            int index = fileName.LastIndexOf(@"\");
                            string shortName = fileName.Substring(index + 1);
                            string newFileName = Path.Combine(WorkingDirectory, shortName);
                            File.Copy(fileName, newFileName, true);
                        }
                        string text = string.Format("Импорт файлов существующего корневого сертификата завершился успешно");
                        string caption = "Импорт файлов существующего корневого сертификата";
                        System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                        BtnSetImpRootCertificateName.IsEnabled = true;

                    }
                    catch (Exception ex)
                    {
                        const string message = "Ошибка импорта файлов существующего корневого сертификата: \r\n{0}\r\nОбратитесь к Администратору сервера";
                        const string caption = "Импорт файлов существующего корневого сертификата завершился ошибкой";
                        string text = string.Format(message, ex.Message);

                        System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                        _log.Error(text, ex);
                    }

                }
            }


        }

        /// <summary>
        /// Generates a 4096-bit RSA self-signed root. It writes five files: the certificate PEM,
        /// the encrypted key PEM, the certificate DER, the encrypted PKCS#8 key DER and a PFX. Each
        /// write failure shows a message and returns, leaving the files written so far. The
        /// configuration is updated only after all five succeed.
        /// </summary>
        private void BtnGenerateRootCertificate_OnClick(object sender, RoutedEventArgs e)
        {
            _log.Info("GenerateRootCertificate");
			// The input rules are: all fields filled, a password of at least 8 characters that
			// matches its confirmation, and a domain containing a dot, which is needed by the
			// split into two DC parts below.
			if (String.IsNullOrWhiteSpace(TxtCertificateName.Text) || String.IsNullOrWhiteSpace(TxtRootCertStrageDomainName.Text) ||
                    String.IsNullOrWhiteSpace(TxtPassword.Password) || TxtPassword.Password.Length < 8 || !TxtPassword.Password.Equals(TxtPasswordConfirm.Password) ||
                    !TxtRootCertStrageDomainName.Text.Contains(@"."))
            {

                const string text = "Все текстовые поля должны быть заполнены,\r\nПароль должен содержать как минимум 8 символов,\r\nполя Пароль и Подтверждение пароля должны совпадать,\r\nимя домена должно содердать хотя бы одну точку";
                const string caption = "Ошибка в заполнении одного или нескольких текстовых полей";
                MessageBoxResult result = System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                _log.Error(text);
                return;
            }
            TxtCertificateName.Text = TxtCertificateName.Text.Trim();
            TxtRootCertStrageDomainName.Text = TxtRootCertStrageDomainName.Text.Trim();
            // The domain is upper-cased before it goes into the distinguished name.
            TxtRootCertStrageDomainName.Text = TxtRootCertStrageDomainName.Text.ToUpper();



            X509Extension caExt = new X509Extension(true, new DerOctetString(new BasicConstraints(true)));

            ExtendedKeyUsage ekUsage = new ExtendedKeyUsage(new[]
            {
                KeyPurposeID.IdKPServerAuth,
                KeyPurposeID.IdKPClientAuth
            });

            var ekUsageext = new X509Extension(false, new DerOctetString(ekUsage));

            KeyUsage keyUsage = new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation | KeyUsage.KeyEncipherment | KeyUsage.KeyCertSign | KeyUsage.CrlSign);

            X509Extension keyUsageext = new X509Extension(true, new DerOctetString(keyUsage));

            // Key generation runs on the UI thread. The delay warning is started on a thread-pool
            // task so its message box does not hold up GenerateKeyPair.
            RsaKeyPairGenerator rsaGenerator = new RsaKeyPairGenerator();
            rsaGenerator.Init(new KeyGenerationParameters(new SecureRandom(), 4096));

            Task.Factory.StartNew(ShowWarningAboutCertificateGeneratingDelay);
            
            AsymmetricCipherKeyPair pair = rsaGenerator.GenerateKeyPair();


            AsymmetricKeyParameter publicKey = pair.Public;
            AsymmetricKeyParameter privateKey = pair.Private;
            var keyTypeext = new X509Extension(false,
                                               new DerOctetString(new SubjectKeyIdentifierStructure(publicKey)));

            // Starting a day in the past keeps the certificate valid immediately even if clocks
            // differ; the end date is 50 years after that start.
            DateTime caNotBefore = System.DateTime.Now.AddDays(-1);
            DateTime caNotAfter = caNotBefore.AddYears(50);

            // The BigInteger constructor with a certainty argument yields a probable prime of
            // exactly 16 bits, between 32768 and 65535, for example 65521. That number becomes the
            // root number used in all file and certificate names.
            BigInteger rootNumber = new BigInteger(16, 16, new System.Random());
            this.CertificateNumberStr = rootNumber.IntValue.ToString();
            
            string fileNameprefix = RootCertificateNamePrefix + @"_" + CertificateNumberStr;
            
            // The number is appended to the entered name, so "MyCA" becomes "MyCA_65521" both in
            // the text box and in the common name.
            TxtCertificateName.Text = TxtCertificateName.Text + @"_" + CertificateNumberStr;
            this.RootCertificateFullName = TxtCertificateName.Text;

            // The serial number is a random positive 32-bit probable prime.
            BigInteger serialNumber = new BigInteger(32, 32, new SecureRandom());
            


            X509V3CertificateGenerator v3CertGen = new X509V3CertificateGenerator();

            this.RootCertificateStorageDomainName = TxtRootCertStrageDomainName.Text;
            // The domain is split at its last dot, so "CORP.EXAMPLE.COM" gives DC=CORP.EXAMPLE and
            // DC=COM. Issuer and subject are the same name, which makes the certificate
            // self-signed.
            int lastDotIndex = RootCertificateStorageDomainName.LastIndexOf(@".");
            string dcPart1 = RootCertificateStorageDomainName.Substring(0, lastDotIndex);
            string dcPart2 = RootCertificateStorageDomainName.Substring(lastDotIndex + 1);
            v3CertGen.SetIssuerDN(new X509Name("CN=" + RootCertificateFullName + ",DC=" + dcPart1 + ",DC=" + dcPart2));

            v3CertGen.SetSubjectDN(new X509Name("CN=" + RootCertificateFullName + ",DC=" + dcPart1 + ",DC=" + dcPart2));

            // valid from one day past from date of creation
            v3CertGen.SetNotBefore(caNotBefore);
            // valid for 50 years from date of creation
            v3CertGen.SetNotAfter(caNotAfter);
            v3CertGen.SetSerialNumber(serialNumber);
            v3CertGen.SetPublicKey(publicKey);
            // These three extensions are added as non-critical. The CA flag and KeyCertSign are
            // what allow this certificate to act as issuer for the children made on Page4.
            v3CertGen.AddExtension(X509Extensions.BasicConstraints, false, new Org.BouncyCastle.Asn1.X509.BasicConstraints(true));
            v3CertGen.AddExtension(X509Extensions.ExtendedKeyUsage, false, ekUsage);
            v3CertGen.AddExtension(X509Extensions.KeyUsage, false, keyUsage);

            // This generator is used for the PEM key encryption and for the PKCS#8 salt and IV
            // below.
            SecureRandom random = SecureRandom.GetInstance(SecureRandomAlgorithm, true);
            random.SetSeed(_seed);

            ISignatureFactory signatureFactory = new Asn1SignatureFactory(MainWindow.SignatureAlgorithm, privateKey);
            ISignatureFactory signatureFactorySecureRandon = new Asn1SignatureFactory(MainWindow.SignatureAlgorithm, privateKey, random);
            // The certificate is signed with its own private key.
            Org.BouncyCastle.X509.X509Certificate certificate = v3CertGen.Generate(signatureFactory);
            int hashCode = certificate.GetHashCode();
            char[] pass = (TxtPassword.Password).ToCharArray();

            TextWriter textWriter = null;

            var generatedCertificate = new MiscPemGenerator(certificate);
            try
            {
                // This writes cacert_N.pem, the file that child generation reads when the root was
                // not imported.
                textWriter = new StreamWriter(Path.Combine(WorkingDirectory, fileNameprefix+".pem"));
                var pemWriter = new Org.BouncyCastle.Utilities.IO.Pem.PemWriter(textWriter);
                pemWriter.WriteObject(generatedCertificate);
                textWriter.Flush();
            }
            catch (Exception ex)
            {
                const string message = "Ошибка записи .pem файла корневого сертификата: \r\n{0}\r\nОбратитесь к Администратору сервера";
                const string caption = "Запись .pem файла корневого сертификата завершилась ошибкой";
                string text = string.Format(message, ex.Message);

                System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                _log.Error(ex.Message, ex);
                return;
            }
            finally
            {
                if (textWriter != null)
                {
                    textWriter.Close();
                    textWriter.Dispose();
                }
            }

            TextWriter textWriterPrivateKey = null;
            // The key pair is written as a PEM encrypted with DES-EDE3-CBC under the root
            // password, as caKey_N.pem. Child generation reads this exact file back through
            // PasswordFinder using the password entered on Page4.
            var generatedPrivateKey = new MiscPemGenerator(pair, "DES-EDE3-CBC", pass, random);
            
            try
            {
                textWriterPrivateKey = new StreamWriter(Path.Combine(WorkingDirectory, RootCertPrivatKeyNamePrefix +@"_"+ CertificateNumberStr+".pem"));
                var pemWriter = new Org.BouncyCastle.Utilities.IO.Pem.PemWriter(textWriterPrivateKey);
                pemWriter.WriteObject(generatedPrivateKey);
                textWriterPrivateKey.Flush();
            }
            catch (Exception ex)
            {
                const string message = "Ошибка записи .pem файла закрытого ключа корневого сертификата: \r\n{0}\r\nПроверьте использование в пароле только символов латиницы и цифр.\r\nОбратитесь к Администратору сервера";
                const string caption = "Запись .pem файла закрытого ключа корневого сертификата завершилась ошибкой";
                string text = string.Format(message, ex.Message);

                System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                _log.Error(ex.Message, ex);
                return;
            }
            finally
            {
                if (textWriterPrivateKey != null)
                {
                    textWriterPrivateKey.Close();
                    textWriterPrivateKey.Dispose();
                }
            }

            // GetEncoded returns the DER form of the certificate, which is written unchanged to
            // cacert_N.der.
            byte[] certificateToByteArray = certificate.GetEncoded();
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(Path.Combine(WorkingDirectory, fileNameprefix + ".der"), FileMode.Create, FileAccess.ReadWrite);
                fileStream.Write(certificateToByteArray, 0, certificateToByteArray.Length);
                fileStream.Flush(true);
            }
            catch (Exception ex)
            {
                const string message = "Ошибка записи .der файла корневого сертификата: \r\n{0}\r\nОбратитесь к Администратору сервера";
                const string caption = "Запись .der файла корневого сертификата завершилась ошибкой";
                string text = string.Format(message, ex.Message);

                System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                _log.Error(ex.Message, ex);
                return;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }
            }

            // The DER key is PKCS#8 EncryptedPrivateKeyInfo (PBES2, AES-256-CBC) under the same root
            // password as the PEM key and the PFX.
            byte[] privateKeyToByteArray = EncryptedPrivateKeyInfoFactory.CreateEncryptedPrivateKeyInfo(Org.BouncyCastle.Asn1.Nist.NistObjectIdentifiers.IdAes256Cbc, PkcsObjectIdentifiers.IdHmacWithSha256, pass, SecureRandom.GetNextBytes(random, 16), 2048, random, privateKey).GetDerEncoded();
            // This writes caKey_N.der. The PKCS#8 structure uses a 16-byte random salt and 2048
            // iterations, and it can be read back by the DER branch of child generation when
            // selected as an imported key.
            FileStream fileStreamPriavetKey = null;
            try
            {
                fileStreamPriavetKey = new FileStream(Path.Combine(WorkingDirectory, RootCertPrivatKeyNamePrefix + @"_"+ CertificateNumberStr + ".der"), FileMode.Create, FileAccess.ReadWrite);
                fileStreamPriavetKey.Write(privateKeyToByteArray, 0, privateKeyToByteArray.Length);
                fileStreamPriavetKey.Flush(true);
            }
            catch (Exception ex)
            {
                const string message = "Ошибка записи .der файла ключа корневого сертификата: \r\n{0}\r\nОбратитесь к Администратору сервера";
                const string caption = "Запись .der файла ключа корневого сертификата завершилась ошибкой";
                string text = string.Format(message, ex.Message);

                System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                _log.Error(ex.Message, ex);
                return;
            }
            finally
            {
                if (fileStreamPriavetKey != null)
                {
                    fileStreamPriavetKey.Close();
                    fileStreamPriavetKey.Dispose();
                }
            }

            // The PFX holds the certificate under the alias cacert_N and the private key under
            // "<full name>_key", with that certificate as its one-element chain. It is protected
            // with the root password.
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            X509CertificateEntry certificateEntry = new X509CertificateEntry(certificate);
            store.SetCertificateEntry(fileNameprefix, certificateEntry);
            AsymmetricKeyEntry asymmetricKeyEntry = new AsymmetricKeyEntry(pair.Private);

            store.SetKeyEntry(RootCertificateFullName + @"_key", asymmetricKeyEntry, new[] { certificateEntry });
            FileStream fileStreamPfx = null;

            try
            {
                fileStreamPfx = new FileStream(Path.Combine(WorkingDirectory, fileNameprefix + ".pfx"), FileMode.Create, FileAccess.ReadWrite);
                store.Save(fileStreamPfx, pass, new SecureRandom());
            }
            catch (Exception ex)
            {
                const string message = "Ошибка записи .pfx файла корневого сертификата: \r\n{0}\r\nОбратитесь к Администратору сервера";
                const string caption = "Запись .pfx файла корневого сертификата завершилась ошибкой";
                string text = string.Format(message, ex.Message);

                System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                _log.Error(ex.Message, ex);
                return;
            }
            finally
            {
                if (fileStreamPfx != null)
                {
                    fileStreamPfx.Close();
                    fileStreamPfx.Dispose();
                }
            }

            string infomessage = $"Файл корневого сертификата {fileNameprefix+".pfx"} создан успешно в рабочей директории";
            string infocaption = "Создание .pfx файла корневого сертификата";
            System.Windows.MessageBox.Show(infomessage, infocaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            _log.Info(infomessage);

            // The recorded root file is the .pfx name, which is what CheckIfRootCertificateExists
            // looks for on the next run.
            RootCertificateFile = fileNameprefix + ".pfx";


            // The root number is persisted so that later runs can rebuild the cacert_N.pem and
            // caKey_N.pem names.
            CertificateCreatorConfiguration.SetNodeValue(CertificateNumberConst, CertificateNumberStr);
            CertificateCreatorConfiguration.SetNodeValue(RootCertificateFileConst, RootCertificateFile);
            // A new root replaces one imported earlier: children are signed by the new root, and the
            // imported one is no longer offered at start.
            IsRootCertificateImported = false;
            CertificateCreatorConfiguration.SetNodeValue(IsRootCertificateImportedConst, "false");
            CertificateCreatorConfiguration.SetNodeValue(ImportedRootCertificateFileConst, null);

            // The passwords are cleared and the button is disabled so the same inputs cannot
            // produce a second root with a doubled name suffix. Page2 now allows Next.
            TxtPassword.Password = String.Empty;
            TxtPasswordConfirm.Password = String.Empty;
            BtnGenerateRootCertificate.IsEnabled = false;
            Page2.CanSelectNextPage = true;
        }

        /// <summary>
        /// Issues a 4096-bit RSA end-entity certificate signed by the current root, and writes its
        /// PEM, DER and PFX. The root certificate and key are read from the working directory, from
        /// cacert_N.pem and caKey_N.pem or from the imported file names. The child counter is
        /// persisted only after all files are written.
        /// </summary>
        private void BtnGenerateChildCertificate_OnClick(object sender, RoutedEventArgs e)
        {
            _log.Info("GenerateChildCertificate");
            // The root key password must be entered for every child; the child password must be at
            // least 8 characters and match its confirmation. The server domain is optional.
            if(String.IsNullOrWhiteSpace(TxtChildCertificateName.Text) || String.IsNullOrWhiteSpace(TxtRootCertificatePassword.Password) ||
                    String.IsNullOrWhiteSpace(TxtChildPassword.Password) || TxtChildPassword.Password.Length < 8 || !TxtChildPassword.Password.Equals(TxtChildPasswordConfirm.Password))
            {
                
                const string text = "Все текстовые поля должны быть заполнены и \r\nполя Пароль и Подтверждение пароля должны совпадать,\r\nПароль должен содержать как минимум 8 символов";
                const string caption = "Ошибка в заполнении одного или нескольких текстовых полей";
                MessageBoxResult result = System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                    _log.Error(text);
                    return;
                
            }
            TxtChildCertificateName.Text = TxtChildCertificateName.Text.Trim();
            if (!String.IsNullOrWhiteSpace(TxtServerDomainName.Text))
            {
                TxtServerDomainName.Text = TxtServerDomainName.Text.Trim();
                TxtServerDomainName.Text = TxtServerDomainName.Text.ToLower();
                // A domain with a dot must contain at least two of them. For example,
                // "srv.corp.local" counts 2 and passes, while "srv.local" counts 1 and is
                // rejected. The loop stops at a dot found at index 0, so ".a.b" counts 0. A name
                // with no dot skips this check entirely.
                if(TxtServerDomainName.Text.Contains(@"."))
                {
                    int dotCount = 0;
                    int dotpos = 0;
                    int startpos = 0;
                    do
                    {
                         dotpos = TxtServerDomainName.Text.IndexOf(@".", startpos);
                        if (dotpos > 0)
                        {
                            startpos = dotpos + 1;
                            dotCount++;
                        }
                    } while (dotpos>0);


                    if (dotCount < 2)
                    {
                        const string text = "В доменном имемени сервера сервера должно быть не менее двух точек";
                        const string caption = "Доменное имя сервера имеет неверный формат";
                        MessageBoxResult result = System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        _log.Error(text);
                        return;
                    }
                }
            }


            // A name that still carries a previous suffix is reduced to its base name before a new
            // suffix is added. For example, "web_65521_3" becomes "web_3" after removing "_65521",
            // and then "web" after cutting at the last underscore.
            if (TxtChildCertificateName.Text.Contains(this.CertificateNumberStr))
            {
                TxtChildCertificateName.Text =
                    TxtChildCertificateName.Text.Replace("_"+this.CertificateNumberStr, string.Empty);
                
                int lastUnderscoreIndex = TxtChildCertificateName.Text.LastIndexOf(@"_");
                TxtChildCertificateName.Text = TxtChildCertificateName.Text.Remove(lastUnderscoreIndex);
            }

            X509Extension caExt = new X509Extension(true, new DerOctetString(new Org.BouncyCastle.Asn1.X509.BasicConstraints(false)));

            ExtendedKeyUsage ekUsage = new ExtendedKeyUsage(new[]
            {
                KeyPurposeID.IdKPServerAuth,
                KeyPurposeID.IdKPClientAuth
            });
            
            var ekUsageext = new X509Extension(false, new DerOctetString(ekUsage));

            // Unlike the root, this key usage has no KeyCertSign, and BasicConstraints(false) is
            // added below, so the child cannot act as a CA.
            KeyUsage keyUsage = new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment);

            X509Extension keyUsageext = new X509Extension(true, new DerOctetString(keyUsage));

            RsaKeyPairGenerator rsaGenerator = new RsaKeyPairGenerator();
            rsaGenerator.Init(new KeyGenerationParameters(new SecureRandom(), 4096));

            Task.Factory.StartNew(ShowWarningAboutCertificateGeneratingDelay);

            AsymmetricCipherKeyPair pair = rsaGenerator.GenerateKeyPair();

            AsymmetricKeyParameter publicKey = pair.Public;
            AsymmetricKeyParameter privateKey = pair.Private;
           

            DateTime caNotBefore = System.DateTime.Now.AddDays(-1);
            DateTime caNotAfter = caNotBefore.AddYears(50);

            // A blank or unparsable counter parses as 0, so the first child is number 1.
            int childCertCurentNumberInt = 0;
            Int32.TryParse(this.ChildCertificateCurrentNumberStr, out childCertCurentNumberInt);

            childCertCurentNumberInt++;

            this.ChildCertificateCurrentNumberStr = childCertCurentNumberInt.ToString();
            // With root 65521 and child 1, the suffix is "_65521_1": the name "web" becomes the CN
            // "web_65521_1", and the files are childcert_65521_1 plus an extension.
            string currentImprint = string.Concat(@"_", this.CertificateNumberStr, @"_", this.ChildCertificateCurrentNumberStr);
            this.TxtChildCertificateName.Text = string.Concat(this.TxtChildCertificateName.Text, currentImprint);
            string fileNameprefix = ChildCertificateNamePrefix + currentImprint;
            BigInteger serialNumber = new BigInteger(32, 32, new SecureRandom());

            X509V3CertificateGenerator v3CertGen = new X509V3CertificateGenerator();

            string rootCertificateNameWithFormat = RootCertificateNamePrefix + @"_" + CertificateNumberStr;
            Stream rootFileStream = null;
            TextReader textReader = null;
            Org.BouncyCastle.X509.X509Certificate origin_cert = null;
            AsymmetricKeyParameter root_publicKey = null;
            

            string rootCertificateNameResource = string.Empty;

            // When the root was imported, its stored file name is used. Otherwise the root PEM
            // name is rebuilt from the root number.
            if (this.IsRootCertificateImported)
            {
                rootCertificateNameResource = this.ImportedRootCertificateFile;
            }
            else
            {
                rootCertificateNameResource = string.Concat(rootCertificateNameWithFormat, @".pem");
            }
            try
            {
                rootFileStream = new FileStream(Path.Combine(WorkingDirectory, rootCertificateNameResource), FileMode.Open, FileAccess.Read);
                // The format is chosen by extension. Imported names were lower-cased when
                // selected, so ".PEM" files also take the PEM path.
                if (rootCertificateNameResource.EndsWith(@".pem"))
                {
                    textReader = new StreamReader(rootFileStream);
                    origin_cert = (Org.BouncyCastle.X509.X509Certificate)new Org.BouncyCastle.OpenSsl.PemReader(textReader).ReadObject();
                }
                else
                {
                    string length = rootFileStream.Length.ToString();
                    int int_lenth = 0;
                    Int32.TryParse(length, out int_lenth);
                    
                    // The DER file is read completely, and the certificate is re-encoded from its
                    // TBS part, an AlgorithmIdentifier holding only the algorithm OID, and the
                    // original signature. It is then parsed into an X509Certificate.
                    var x509CertificateStructure = Org.BouncyCastle.Asn1.X509.X509CertificateStructure.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(TlsUtilities.ReadFully(int_lenth, rootFileStream)));
                    var tBSCertificate = x509CertificateStructure.TbsCertificate;
                    var signatureAlgorithm = x509CertificateStructure.SignatureAlgorithm;

                    byte[] encodable = new DerSequence(
                    tBSCertificate,
                         new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(signatureAlgorithm.Algorithm),
                        x509CertificateStructure.Signature).GetEncoded();


                    origin_cert = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(encodable); 
                }
                // The root public key is kept for the AuthorityKeyIdentifier extension added
                // below.
                root_publicKey = origin_cert.GetPublicKey();
                // The child's issuer is the signing certificate's subject, which also holds for an
                // imported intermediate whose own issuer differs.
                v3CertGen.SetIssuerDN(origin_cert.SubjectDN);
            }
            catch (Exception ex)
            {
                const string message = "Ошибка чтения {0} файла корневого сертификата: \r\n{1}\r\nОбратитесь к Администратору сервера";
                const string caption = "Чтение {0} файла корневого сертификата завершилась ошибкой";
                string text = string.Format(message, rootCertificateNameResource,ex.Message);
                string cpt = string.Format(caption, rootCertificateNameResource);

                System.Windows.MessageBox.Show(text, cpt, MessageBoxButton.OK, MessageBoxImage.Hand);
            _log.Error(ex.Message, ex);
                return;
            }
            finally
            {
                if (textReader != null)
                {
                    textReader.Close();
                    textReader.Dispose();
                }
                if (rootFileStream != null)
                {
                    rootFileStream.Close();
                    rootFileStream.Dispose();
                }
            }

            AsymmetricKeyParameter origin_privateKey = null;
            string privateKeyResource = string.Empty;
            
            // The key file follows the same rule: the imported name, or caKey_N.pem rebuilt from
            // the root number.
            if (this.IsRootCertificateImported)
            {
                privateKeyResource = this.ImportedRootCertificatePrivateKeyFile;
            }
            else
            {
                privateKeyResource = string.Concat(RootCertPrivatKeyNamePrefix, @"_", CertificateNumberStr, @".pem");
            }
            try
            {
                rootFileStream = new FileStream(Path.Combine(WorkingDirectory, privateKeyResource), FileMode.Open, FileAccess.Read);

                if (privateKeyResource.EndsWith(@".pem"))
                {
                    textReader = new StreamReader(rootFileStream);
                    IPasswordFinder pwdFinder = new PasswordFinder(TxtRootCertificatePassword.Password);
                    // The PEM must decode to a key pair; it is decrypted with the root password
                    // from Page4, and only its private half is used for signing.
                    origin_privateKey = (((Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair)new Org.BouncyCastle.OpenSsl.PemReader(textReader, pwdFinder).ReadObject())).Private;
                }
                else
                {

                    string length = rootFileStream.Length.ToString();
                    int int_lenth = 0;
                    Int32.TryParse(length, out int_lenth);

                   
                    // A DER key is PKCS#8 holding an RSA key: either encrypted with the root password
                    // (EncryptedPrivateKeyInfo, the form the root DER key is written in) or without a
                    // password (PrivateKeyInfo, which starts with its version number).
                    var keyObject = Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(TlsUtilities.ReadFully(int_lenth, rootFileStream));
                    var traditionalKey = Asn1Sequence.GetInstance(keyObject)[0] is DerInteger ? Org.BouncyCastle.Asn1.Pkcs.PrivateKeyInfo.GetInstance(keyObject) : PrivateKeyInfoFactory.CreatePrivateKeyInfo(TxtRootCertificatePassword.Password.ToCharArray(), EncryptedPrivateKeyInfo.GetInstance(keyObject));
                    // Only RSA is handled: the decoded key is read as an RSA structure and rebuilt
                    // into CRT private key parameters that the signature factory accepts.
                    var bag = RsaPrivateKeyStructure.GetInstance(traditionalKey.ParsePrivateKey());
                    origin_privateKey = new RsaPrivateCrtKeyParameters(
                        bag.Modulus,
                        bag.PublicExponent,
                        bag.PrivateExponent,
                        bag.Prime1,
                        bag.Prime2,
                        bag.Exponent1,
                        bag.Exponent2,
                        bag.Coefficient);
                }

            }
            catch (Exception ex)
            {
                const string message = "Ошибка чтения {0} файла закрытого ключа корневого сертификата: \r\n{1}\r\nОбратитесь к Администратору сервера";
                const string caption = "Чтение {0} файла закрытого ключа корневого сертификата завершилась ошибкой";
                string text = string.Format(message, privateKeyResource, ex.Message);
                string cpt = string.Format(caption, privateKeyResource);

                System.Windows.MessageBox.Show(text, cpt, MessageBoxButton.OK, MessageBoxImage.Hand);
            _log.Error(ex.Message, ex);
                return;
            }
            finally
            {
                if (textReader != null)
                {
                    textReader.Close();
                    textReader.Dispose();
                }
                if (rootFileStream != null)
                {
                    rootFileStream.Close();
                    rootFileStream.Dispose();
                }

            }

            // The child subject holds only the CN, while the issuer was copied from the root's
            // subject.
            v3CertGen.SetSubjectDN(new X509Name("CN=" + this.TxtChildCertificateName.Text));

            v3CertGen.SetSerialNumber(serialNumber);
            v3CertGen.SetNotBefore(caNotBefore);
            v3CertGen.SetNotAfter(caNotAfter);
            v3CertGen.SetPublicKey(publicKey);


            // For "srv.corp.local" the SubjectAlternativeName lists the DNS names "srv" and
            // "srv.corp.local". A name without a dot gives a single DNS entry.
            if (!String.IsNullOrWhiteSpace(TxtServerDomainName.Text))
            {
                GeneralName generalNameDNSNameEntries1 = null;
                GeneralName generalNameDNSNameEntries2 = null;
                GeneralName[] generalNameDNSNameEntry = null;
                if (!TxtServerDomainName.Text.Contains(@"."))
                {
                    generalNameDNSNameEntries1 = new GeneralName(GeneralName.DnsName, TxtServerDomainName.Text);
                    generalNameDNSNameEntry = new GeneralName[] { generalNameDNSNameEntries1 };
                }
                else
                {
                    int posDot = TxtServerDomainName.Text.IndexOf(@".", 0);
                    string postPart = TxtServerDomainName.Text.Substring(0, posDot);
                    generalNameDNSNameEntries1 = new GeneralName(GeneralName.DnsName, postPart);
                    generalNameDNSNameEntries2 = new GeneralName(GeneralName.DnsName, TxtServerDomainName.Text);
                    generalNameDNSNameEntry = new GeneralName[] { generalNameDNSNameEntries1, generalNameDNSNameEntries2 };
                }

                Org.BouncyCastle.Asn1.X509.GeneralNames generalNames = new Org.BouncyCastle.Asn1.X509.GeneralNames(generalNameDNSNameEntry);
                v3CertGen.AddExtension(X509Extensions.SubjectAlternativeName, false, generalNames);
            }

            // The AuthorityKeyIdentifier comes from the root public key and the
            // SubjectKeyIdentifier from the child's own key, which links the child to its issuer.
            v3CertGen.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifierStructure(root_publicKey));
            
            v3CertGen.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(publicKey));
            v3CertGen.AddExtension(X509Extensions.BasicConstraints, false, new Org.BouncyCastle.Asn1.X509.BasicConstraints(false));
            
            v3CertGen.AddExtension(X509Extensions.ExtendedKeyUsage, false, ekUsage);
            v3CertGen.AddExtension(X509Extensions.KeyUsage, false, keyUsage);

            SecureRandom random = SecureRandom.GetInstance(SecureRandomAlgorithm, false);
            random.SetSeed(_seed);
            ISignatureFactory signatureFactory = new Asn1SignatureFactory(MainWindow.SignatureAlgorithm, origin_privateKey);
            ISignatureFactory signatureFactorySecureRandon = new Asn1SignatureFactory(MainWindow.SignatureAlgorithm, origin_privateKey, random);
            // The certificate is signed with the root private key read above, not with the child
            // key.
            Org.BouncyCastle.X509.X509Certificate certificate = v3CertGen.Generate(signatureFactory);

            int hashCode = certificate.GetHashCode();
            var subjectAlternativeNames = certificate.GetSubjectAlternativeNames();
            // The child password protects only the PFX. The child private key is written nowhere
            // else.
            char[] pass = (TxtChildPassword.Password).ToCharArray();


            TextWriter textWriter = null;

            var generatedCertificate = new MiscPemGenerator(certificate);
            try
            {
                // This writes childcert_<root>_<n>.pem with the certificate only.
                textWriter = new StreamWriter(Path.Combine(WorkingDirectory, fileNameprefix + ".pem"));
                var pemWriter = new Org.BouncyCastle.Utilities.IO.Pem.PemWriter(textWriter);
                pemWriter.WriteObject(generatedCertificate);
                textWriter.Flush();
            }
            catch (Exception ex)
            {
                const string message = "Ошибка записи .pem файла дочернего сертификата: \r\n{0}\r\nОбратитесь к Администратору сервера";
                const string caption = "Запись .pem файла дочернего сертификата завершилась ошибкой";
                string text = string.Format(message, ex.Message);

                System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                _log.Error(ex.Message, ex);
                return;
            }
            finally
            {
                if (textWriter != null)
                {
                    textWriter.Close();
                    textWriter.Dispose();
                }
            }


            byte[] certificateToByteArray = certificate.GetEncoded();
            FileStream fs = null;
            try
            {
                fs = new FileStream(Path.Combine(WorkingDirectory, fileNameprefix + ".der"), FileMode.Create, FileAccess.ReadWrite);
                fs.Write(certificateToByteArray, 0, certificateToByteArray.Length);
            }
            catch (Exception ex)
            {
                const string message = "Ошибка записи .der файла дочернего сертификата: \r\n{0}\r\nОбратитесь к Администратору сервера";
                const string caption = "Запись .der файла дочернего сертификата завершилась ошибкой";
                string text = string.Format(message, ex.Message);

                System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                _log.Error(ex.Message, ex);
                return;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }

            }

            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            X509CertificateEntry certificateEntry = new X509CertificateEntry(certificate);
            // The PFX stores the certificate under the file prefix alias and the key under "<child
            // CN>_key", chained to the certificate, protected by the child password.
            store.SetCertificateEntry(fileNameprefix, certificateEntry);
            AsymmetricKeyEntry asymmetricKeyEntry = new AsymmetricKeyEntry(pair.Private);
            
            store.SetKeyEntry(TxtChildCertificateName.Text + @"_key", asymmetricKeyEntry, new[] { certificateEntry});
            FileStream fileStreamPfx = null;

            try
            {
                fileStreamPfx = new FileStream(Path.Combine(WorkingDirectory, fileNameprefix + ".pfx"), FileMode.Create, FileAccess.ReadWrite);
                store.Save(fileStreamPfx, pass, new SecureRandom());
            }
            catch (Exception ex)
            {
                const string message = "Ошибка записи .pfx файла дочернего сертификата: \r\n{0}\r\nОбратитесь к Администратору сервера";
                const string caption = "Запись .pfx файла дочернего сертификата завершилась ошибкой";
                string text = string.Format(message, ex.Message);

                System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                _log.Error(ex.Message, ex);
                return;
            }
            finally
            {
                if (fileStreamPfx != null)
                {
                    fileStreamPfx.Close();
                    fileStreamPfx.Dispose();
                }
            }

            string infomessage = $@"Файл дочернего сертификата {fileNameprefix}.pfx создан успешно в рабочей директории";
            string infocaption = @"Создание .pfx файла дочернего сертификата";
            System.Windows.MessageBox.Show(infomessage, infocaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            _log.Info(infomessage);

            // The new count is saved only here, after every file has been written.
            CertificateCreatorConfiguration.SetNodeValue(ChildCertificateCurrentNumberConst, this.ChildCertificateCurrentNumberStr);

            // The button is relabelled for issuing another child. The password boxes are emptied,
            // so each further child needs both passwords again.
            this.BtnGenerateChildCertificate.Content = "Создать еще один дочерний сертификат";
            this.BtnGenerateChildCertificate.Width = 300;
            TxtChildPassword.Password = String.Empty;
            TxtChildPasswordConfirm.Password = String.Empty;
            TxtRootCertificatePassword.Password = String.Empty;
            Page4.CanSelectNextPage = true;
        }

        private void BtnOpenWorkingDirectory_OnClick(object sender, RoutedEventArgs e)
        {

            DisplayWorkingDirectory();

        }

        /// <summary>
        /// A file-open dialog starting in the working directory is used as a folder viewer;
        /// whatever the user selects is ignored.
        /// </summary>
        private void DisplayWorkingDirectory()
        {
            _log.Info("DisplayWorkingDirectory()");
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog()
            {
                CheckFileExists = true,
                CheckPathExists = true,
                ReadOnlyChecked = false,
                Multiselect = true,
                AddExtension = true,
                DefaultExt = @"*",
                Filter = "All files (*.*)|*.*",
                FilterIndex = 1,
                Title = @"Просмотр рабочей директории",
                InitialDirectory = WorkingDirectory
            };

            ofd.ShowDialog();
            ofd.Dispose();
        }

        /// <summary>
        /// Copies the working directory, subfolders included, into a chosen folder. Cancelling does
        /// nothing, and any failure is shown and logged.
        /// </summary>
        private void BtnCopyWholeWorkingDirectory_OnClick(object sender, RoutedEventArgs e)
        {
            _log.Info("BtnCopyWholeWorkingDirectory_OnClick(...)");
            string copyToPath = string.Empty;

            using (var fbd = new FolderBrowserDialog())
            {
                try
                {
                    fbd.ShowNewFolderButton = true;
                    if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        copyToPath = fbd.SelectedPath;
                        DirectoryCopy(WorkingDirectory, copyToPath, true);
                        string filecopyComplete = string.Format("Экспорт рабочей директории утилиты выполнен успешно");
                        string caption = "Экспорт рабочей директории утилиты создания сертификатов";
                        System.Windows.MessageBox.Show(filecopyComplete, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                catch (Exception ex)
                {
                    const string message = "Произошла ошибка экспорта рабочей директории утилиты: \r\n{0}\r\nОбратитесь к Администратору сервера";
                    const string caption = "Экспорт рабочей директории утилиты создания сертификатов завершился ошибкой";
                    string text = string.Format(message, ex.Message);

                    System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);

                    _log.Error(text, ex);
                }
            }
        }

        /// <summary>
        /// Recursive copy in which existing destination files are overwritten. The destination is
        /// created when its name is non-blank and the folder does not exist. Subdirectories are
        /// copied only when copySubDirs is true.
        /// </summary>
        private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // The subdirectory list is taken before copying, so the recursion visits the
            // subfolders present at that moment.
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            if (!String.IsNullOrWhiteSpace(destDirName)&&!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }
            

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Only the bare file name, lower-cased, is kept, so the certificate must sit in the
        /// working directory, where the import button copies it. Nothing is persisted until the key
        /// file is chosen.
        /// </summary>
        private void BtnSetImpRootCertificateName_OnClick(object sender, RoutedEventArgs e)
        {
            _log.Info(@"BtnSetImpRootCertificateName_OnClick(...)");
            string rootCertificateFileName = null;
            using (var fd = new OpenFileDialog())
            {
                fd.CheckFileExists = true;
                fd.CheckPathExists = true;
                fd.ReadOnlyChecked = true;
                fd.Multiselect = false;
                fd.AddExtension = true;
                fd.DefaultExt = ".pem";
                fd.Filter = "PEM (.pem)|*.pem|DER (*.der)|*.der";
                fd.FilterIndex = 1;

                fd.Title = "Выбор файла существующего корневого сертификата";
                fd.InitialDirectory = WorkingDirectory;

                if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    rootCertificateFileName = fd.SafeFileName;
                    rootCertificateFileName = rootCertificateFileName.ToLower();
                    ImportedRootCertificateFile = rootCertificateFileName;
                    BtnSetImpRootCertificatePrivateKeyName.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Choosing the key completes the import. It sets the import flag, draws a fresh 16-bit
        /// prime as root number for naming children, persists the four import-related nodes and
        /// enables Next on Page3.
        /// </summary>
        private void BtnSetImpRootCertificatePrivateKeyName_OnClick(object sender, RoutedEventArgs e)
        {
            _log.Info(@"BtnSetImpRootCertificatePrivateKeyName_OnClick(...)");
            string rootCertificatePrivateKeyFileName = null;
            using (var fd = new OpenFileDialog())
            {
                fd.CheckFileExists = true;
                fd.CheckPathExists = true;
                fd.ReadOnlyChecked = true;
                fd.Multiselect = false;
                fd.AddExtension = true;
                fd.DefaultExt = ".pem";
                fd.Filter = "PEM (.pem)|*.pem|DER (*.der)|*.der";
                fd.FilterIndex = 1;
                fd.Title = "Выбор файла закрытого ключа корневого сертификата";
                fd.InitialDirectory = WorkingDirectory;

                if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    rootCertificatePrivateKeyFileName = fd.SafeFileName;
                    rootCertificatePrivateKeyFileName = rootCertificatePrivateKeyFileName.ToLower();
                    ImportedRootCertificatePrivateKeyFile = rootCertificatePrivateKeyFileName;
                    IsRootCertificateImported = true;

                    BigInteger rootNumber = new BigInteger(16, 16, new System.Random());
                    this.CertificateNumberStr = rootNumber.IntValue.ToString();
                    CertificateCreatorConfiguration.SetNodeValue(CertificateNumberConst, this.CertificateNumberStr);
                    CertificateCreatorConfiguration.SetNodeValue(IsRootCertificateImportedConst, "true");
                    CertificateCreatorConfiguration.SetNodeValue(ImportedRootCertificateFileConst, this.ImportedRootCertificateFile);
                    CertificateCreatorConfiguration.SetNodeValue(ImportedRootCertificatePrivateKeyFileConst, this.ImportedRootCertificatePrivateKeyFile);
                    // The imported root replaces one generated earlier, which is no longer offered at
                    // start.
                    CertificateCreatorConfiguration.SetNodeValue(RootCertificateFileConst, null);

                    Page3.CanSelectNextPage = true;
                }
            }
        }


        /// <summary>
        /// Runs on a thread-pool task started just before key generation, so the notice appears
        /// while the keys are being computed.
        /// </summary>
        private void ShowWarningAboutCertificateGeneratingDelay()
        {
            const string text = "Создание файла сертификата требует примено 30 секунд,\r\n пожалуйста, подождите...";
            const string caption = "Создание файла сертификата";
            System.Windows.MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);

        }

        /// <summary>
        /// Supplies the fixed password to PemReader when it decrypts an encrypted PEM key; a new
        /// character array is returned on each request.
        /// </summary>
        private class PasswordFinder : IPasswordFinder
        {
            private string _password = String.Empty;

            public PasswordFinder(string password)
            {
                _password = password;
            }


            public char[] GetPassword()
            {
                return _password.ToCharArray();
            }

        }

        /// <summary>
        /// Toggles between normal and maximized. A minimized window goes back to normal.
        /// </summary>
        private void BtnMaximize_OnClick(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }
        }
    
        private void BtnMinimize_OnClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
    
        private void BtnCloseApp_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        
    }
}
