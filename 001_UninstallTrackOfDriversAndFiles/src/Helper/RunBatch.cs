using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;

namespace UninstallTrackOfDriversAndFiles.Helper
{
    class RunBatch
    {
        /// <summary>
        /// Method for running our batch file for Already logged in user (except Administator)
        /// </summary>
        /// <param name="UserName"> string</param>
        /// <param name="Password"> string</param>
        public void RunBatchForUser(string UserName, string Password)
        {
            try
            {
                var sPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                SecureString pwd = new SecureString();
                for (int i = 0; i < Password.Length; i++)
                {
                    pwd.AppendChar(Password[i]);
                }
               

                if (File.Exists(sPath + @"\uninstall_driver.bat"))
                {
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = sPath + @"\uninstall_driver.bat";
                    psi.RedirectStandardError = true;
                    psi.RedirectStandardOutput = true;
                    psi.UseShellExecute = false;
                    psi.CreateNoWindow = true;
                    psi.UserName = UserName;
                    psi.Password = pwd;
                    psi.Domain = Environment.MachineName;

                    //Uninstallation of Filter driver
                    Process procStart = new Process();
                    procStart.StartInfo = psi;
                    procStart.Start();
                    // Wait for the batch file to finish.
                    procStart.WaitForExit();
                    procStart.Close();
                }
            }
            catch(Exception exp)
            {

            }

        }


        /// <summary>
        /// Method for running our batch file for Admin user
        /// </summary>
        public void RunBatchForAdmin()
        {
            try
            {
                var sPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                if (File.Exists(sPath + @"\uninstall_driver.bat"))
                {
                    
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = sPath + @"\uninstall_driver.bat";


                    psi.RedirectStandardError = true;
                    psi.RedirectStandardOutput = true;
                    psi.UseShellExecute = false;
                    psi.CreateNoWindow = true;


                    

                    //Uninstallation of Filter driver
                    Process procStart = new Process();
                    procStart.StartInfo = psi;
                    procStart.Start();
                    // Wait for the batch file to finish.
                    procStart.WaitForExit();
                    procStart.Close();
                }
            }
            catch(Exception exp)
            {

            }
        }


        
        /// <summary>
        /// Function to copy a folder with its subfolders and files into a target folder,
        /// skipping files that already exist there
        /// </summary>
        public static void CopyFolder(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                foreach (DirectoryInfo dir in source.GetDirectories())
                    CopyFolder(dir, target.CreateSubdirectory(dir.Name));
                foreach (FileInfo file in source.GetFiles())
                {

                    if (File.Exists(file.FullName) && !File.Exists(Path.Combine(target.FullName, file.Name)))
                    {
                        file.CopyTo(Path.Combine(target.FullName, file.Name));
                    }
                }
            }
            catch(Exception exp)
            {

            }
        }
    }
}
