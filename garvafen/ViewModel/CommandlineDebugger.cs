/*
 * Echoes debug messages to the console and, when a Commandline.debug marker file exists in the
 * local application data logs folder, also appends them to Commandline.txt there. The constructor
 * deletes any previous Commandline.txt and opens a new writer, so each run starts a fresh log.
 */
using System;
using System.IO;

namespace garvafen.ViewModel
{
    class CommandlineDebugger
    {
        /// <summary>
        /// Checks the disk on every access, so creating or deleting the marker changes Output's
        /// behaviour at run time.
        /// </summary>
        public bool HasCheckFile
        {
            get
            {
                string strFile =  appDataFolder + "Commandline.debug";
                return File.Exists(strFile);
            }
        }

        /// <summary>
        /// Ends with a backslash so plain concatenation with a file name forms a full path.
        /// </summary>
        readonly string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\BeamOp\\logs\\";

        StreamWriter OutputFile = null;
        public CommandlineDebugger()
        {
            if(HasCheckFile)
            {
                Console.WriteLine($"[CommandlineDebugger] Start");
                string strFilePath = Path.Combine(appDataFolder, "Commandline.txt");
                try
                {
                    if (File.Exists(strFilePath))
                    {
                        File.Delete(strFilePath);
                    }
                    InitialEnableFile();
                }
                catch (Exception e)
                {
                    Console.WriteLine($"[CommandlineDebugger] Exception Err: {e.Message}");
                }
            }
        }

        public void Output(string strMsg)
        {
            Console.WriteLine(strMsg);

            try
            {
                if (HasCheckFile)
                {
                    // If the writer was never opened, for example because the marker appeared
                    // after construction, this throws and the error is written to the console
                    // instead.
                    OutputFile.WriteLine(strMsg);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"[Output] Exception Err: {e.Message}");
            }
        }

        private bool InitialEnableFile()
        {
            try
            {
                if (HasCheckFile)
                {
                    // Opened in append mode, but the constructor has just deleted the file, so
                    // each run begins empty. Each line is flushed, so none is lost at exit.
                    OutputFile = new StreamWriter(Path.Combine(appDataFolder, "Commandline.txt"), true) { AutoFlush = true };
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"[InitialEnableFile] Exception Err: {e.Message}");
            }

            return false;
        }


    }
}
