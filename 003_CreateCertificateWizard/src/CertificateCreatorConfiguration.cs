/*
 * Static helpers that read and write the text of a single element in the wizard's XML
 * configuration file. Each call loads the file again from ConfigurationFilePath, and SetNodeValue
 * saves the whole document back, so values written by one call are seen by the next. Both paths
 * start out in the Documents\Certificate folder under file names taken from AppSettings, and the
 * main window reassigns them when the working directory changes. Failures never propagate to the
 * caller: they show a message box and are logged, and GetNodeValue then returns null.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using log4net;
using log4net.Config;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Crypto.Operators;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Pkcs;

namespace CreateCertificateWizard
{
    public class CertificateCreatorConfiguration
    {
        #region Configuration parameters

        static readonly ILog Log = LogManager.GetLogger(typeof(CertificateCreatorConfiguration));

        /// <summary>
        /// Mutable static: MainWindow overwrites it with a path inside the chosen working
        /// directory, and every later GetNodeValue and SetNodeValue call uses the new file.
        /// </summary>
        public static string ConfigurationFilePath = Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Certificate"), ConfigurationManager.AppSettings["ConfigurationFile"]);
        /// <summary>
        /// Only the main window uses this path, when it copies the template ReadMe into the working
        /// directory; it is reassigned there together with ConfigurationFilePath.
        /// </summary>
        public static string ReadMeFilePath = Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Certificate"), ConfigurationManager.AppSettings["ReadMeFile"]);
        #endregion

        #region Public Helper methods

        /// <summary>
        /// Возвращает значение указанного узла
        /// </summary>
        /// <param name="nodeName">Название узла</param>
        public static string GetNodeValue(string nodeName)
        {
            Log.Info("GetNodeValue(nodeName)");
            // Stays null when loading or lookup fails, which is what callers test with
            // IsNullOrWhiteSpace.
            string nodeValue = null;

            try
            {
                var xDoc = new XmlDocument();
                xDoc.Load(ConfigurationFilePath);
                // The first element with this tag anywhere in the document is used. For a missing
                // tag the list indexer yields null, so InnerText throws, and the catch below turns
                // that into a message box and a null result.
                nodeValue = xDoc.GetElementsByTagName(nodeName)[0].InnerText;
            }
            catch (Exception ex)
            {
                string msg = "Ошибка запроса величины узла: \r\n" + ex.Message + "\r\nОбратитесь к Администратору сервера";
                string title = "Запрос величины узла завершился ошибкой";
                MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Hand);
                Log.Error(msg, ex);
            }

            return nodeValue;
        }

        /// <summary>
        /// Установка величины указанного узла
        /// </summary>
        /// <param name="nodeName">Название узла</param>
        /// <param name="val">Значение</param>
        public static void SetNodeValue(string nodeName, string val)
        {
            Log.Info("SetNodeValue(nodeName, val)");
            try
            {
                var xDoc = new XmlDocument();
                xDoc.Load(ConfigurationFilePath);
                // The change is made on the first matching element only. If the tag is missing,
                // the exception skips Save, so the file on disk keeps its old content.
                xDoc.GetElementsByTagName(nodeName)[0].InnerText = val;
                // Each call performs a full load and save cycle, so a run of SetNodeValue calls
                // rewrites the file once per call.
                xDoc.Save(ConfigurationFilePath);
            }
            catch (Exception ex)
            {
                string msg = "Ошибка установки величины узла: \r\n" + ex.Message + "\r\nОбратитесь к Администратору сервера";
                string title = "Установка величины узла завершилась ошибкой";
                MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Hand);
                Log.Error(msg, ex);
            }
        }
        #endregion
    }
}
