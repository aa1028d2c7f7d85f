/*
 * Lays out two working directory trees under a caller-supplied base path. The first only computes
 * its subfolder paths until InitFolders deletes and recreates each one empty. The second builds
 * its folders and a starter info.xml at construction and keeps whatever already exists there.
 */
using System.Text;
using System.Security.Cryptography;
using System.IO;
using jalvivik.shared.utils;
using Ionic.Zip;
using jalvivik.client.data.model;


namespace jalvivik.client.diy
{
    public class CustomTempFolder
    {
        public string OriginImageFolder;  
        public string OutputFolder; 
        public string OutputThumbFolder;  
        public string UserImageFolder;
        public string UserScaledImageFolder; 
        public string UserImageThumbFolder;
        public string MainfestXmlFilePath;

        public readonly string BaseFolder;


        public CustomTempFolder(string baseFolder)
        {
            this.BaseFolder = baseFolder;
            // Each folder path ends with a separator, so later Path.Combine calls append file
            // names directly.
            OriginImageFolder = Path.Combine(baseFolder, @"originImage\");
            OutputFolder = Path.Combine(baseFolder, @"output\");
            OutputThumbFolder = Path.Combine(baseFolder, @"output\thumb\");

            UserImageFolder = Path.Combine(baseFolder, @"userImage\");
            UserScaledImageFolder = Path.Combine(baseFolder, @"userImage\scale\");
            UserImageThumbFolder = Path.Combine(baseFolder, @"userImage\thumb\");

            // The manifest sits inside OriginImageFolder, so InitFolders deletes any existing
            // manifest along with that folder.
            MainfestXmlFilePath = Path.Combine(OriginImageFolder , "mainfest.xml");
        }



        /// <summary>
        /// Order matters: a parent folder is reset before its nested folders. Resetting output
        /// after output\thumb would delete thumb again.
        /// </summary>
        public void InitFolders()
        {
            initFolder(OriginImageFolder);
            initFolder(OutputFolder);
            initFolder(OutputThumbFolder);
            initFolder(UserImageFolder);
            initFolder(UserImageThumbFolder);
            initFolder(UserScaledImageFolder);
        }



        /// <summary>
        /// Any existing folder is removed recursively with all its contents, so the result is
        /// always an empty folder.
        /// </summary>
        private void initFolder(string foldername)
        {
            try
            {
                //if folder is already existed 
                if (Directory.Exists(foldername))
                {
                    //remove the folder
                    Directory.Delete(foldername, true);
                }

                //create the folder
                Directory.CreateDirectory(foldername);
            }
            catch
            {
                // The exception is rethrown unchanged, and earlier folders stay reset.
                throw;
            }
        }

    }

    public class CustomResultTempFolder
    {
        public readonly string InfoXmlFilePath;
        public readonly string ThumbFolder;

        public readonly string BaseFolder;

        public CustomResultTempFolder(string baseDir)
        {
            this.BaseFolder = baseDir;
            InfoXmlFilePath = Path.Combine(baseDir, "info.xml");
            ThumbFolder = Path.Combine(baseDir, "thumb");

            // The folders must exist before the info file can be written into BaseFolder.
            EnusreFolders();

            EnsureInfoXml(InfoXmlFilePath);
        }

        /// <summary>
        /// An existing file is left as it is, even if it is empty or invalid.
        /// </summary>
        private void EnsureInfoXml(string infoFilePath)
        {
            //if the info file isn't exist
            if (!File.Exists(infoFilePath))
            {
                //write an empty xml with only album list node to the file
                File.WriteAllText(infoFilePath, "<?xml version=\"1.0\" encoding=\"utf-8\"?><albumlist></albumlist>", Encoding.UTF8);
            }
        }



        private void EnusreFolders()
        {
            // This check is not strictly required, since CreateDirectory on ThumbFolder would also
            // create BaseFolder.
            if (!Directory.Exists(BaseFolder))
            {
                Directory.CreateDirectory(BaseFolder);
            }

            if (!Directory.Exists(ThumbFolder))
            {
                Directory.CreateDirectory(ThumbFolder);
            }


        }
       
    }



}
