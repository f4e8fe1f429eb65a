/*
 * Splits a file into numbered .bin chunks of a set number of MiB and writes an index holding the
 * original name and CRC, then each chunk's name and CRC. GatherFile rebuilds a file from such an
 * index, checking each chunk's CRC and then the whole file's. SplitFile checks its own output by
 * gathering into a .tmp file. EraseSplitFiles deletes the chunks and the index. Every CRC is the
 * hex text made by GetFileCrc, so values written and read are compared as strings.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

namespace ScannerSoftwareUpdater
{
    class Splitter
    {
        /// <summary>
        /// Writes the index path to output and a result text to message; returns false on a CRC
        /// mismatch in the check or on any exception.
        /// </summary>
        public static bool SplitFile(string input, ref string output, ref string message, int splitsize)
        {
            Program.TraceInfo("SplitFile - file size is " + splitsize.ToString());

            // input and output may contain xxxx.exe - must be removed before tmpfiles are created
            string extension = Path.GetExtension(input);
            // The index path is the input path with its extension replaced by
            // Program.IndexExtension; the chunk names below are built from it.
            output = input.Substring(0, input.Length - extension.Length) + Program.IndexExtension;
            message = "";

            try
            {
                string crc = GetFileCrc(input);
                Program.TraceInfo("File " + input + " has CRC " + crc);

                // put the crc in the first lines of the index file
                using (FileStream fs = new FileStream(input, FileMode.Open, FileAccess.Read, FileShare.None))
                {

                    // overwrite but rebuild index
                    if (File.Exists(output)) File.Delete(output);
                    using (StreamWriter indexWriter = new StreamWriter(output, true))
                    {
                        indexWriter.WriteLine(Path.GetFileName(input));
                        indexWriter.WriteLine(crc);
                        // splitsize is in MiB. Example: splitsize 10 gives a 10,485,760-byte
                        // buffer, so a 25 MiB input becomes _001.bin and _002.bin of 10 MiB each
                        // and _003.bin of 5 MiB.
                        byte[] buffer = new byte[1048576 * splitsize];
                        int bytesRead = 0, i = 0;
                        while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            i++;
                            // The three-digit counter keeps chunk names in order: _001, _002, and
                            // so on.
                            String outputFilename = output.Replace(Program.IndexExtension, "_" + i.ToString("D3") + ".bin");
                            using (FileStream outputFile = new FileStream(outputFilename, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                outputFile.Write(buffer, 0, bytesRead);
                                outputFile.Close();
                            }
                            // The CRC is taken from the chunk as written to disk, not from the
                            // buffer, so the index describes the files that will be gathered.
                            string fileCrc = GetFileCrc(outputFilename);

                            Program.TraceInfo("File " + outputFilename + " has CRC " + fileCrc);

                            indexWriter.WriteLine(Path.GetFileName(outputFilename));
                            indexWriter.WriteLine(fileCrc);

                        }
                        fs.Close();
                        indexWriter.Close();
                    }
                }

                GC.Collect();

                // Rebuilding into a .tmp file and matching the original CRC shows the chunks and
                // index can restore the input; the .tmp file is only removed on success.
                if (!GatherFile(output, output.Replace(Program.IndexExtension, ".tmp")))
                {
                    message = "Crc error in files";
                    return false;
                }

                File.Delete(output.Replace(Program.IndexExtension, ".tmp"));
                message = "Ended successfully";
                return true;
            }
            catch
            {
                message = "Exception in SplitFile";
                return false;
            }

        }

        /// <summary>
        /// The first two index lines give the original file name and the whole-file CRC; after them
        /// the lines alternate chunk name and chunk CRC until the end of the file or a blank line.
        /// Chunks are read from the output's directory. Returns true only when the combined CRC
        /// equals the indexed one.
        /// </summary>
        public static bool GatherFile(string input, string output)
        {
            try
            {
                string indexFileCrc, combinedFileCrc;
                using (StreamReader indexReader = new StreamReader(input))
                {
                    string indexFilename = indexReader.ReadLine();
                    indexFileCrc = indexReader.ReadLine();
                    // With no output given, the file is rebuilt next to the index under the name
                    // recorded in the index.
                    if (output == null || output == "") output = Path.Combine(Path.GetDirectoryName(input), Path.GetFileName(indexFilename));

                    Program.TraceInfo("GatherFile " + input + " -> " + output);


                    if (File.Exists(output)) File.Delete(output);
                    using (FileStream outputFile = new FileStream(output, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        byte[] buffer = new byte[1048576 * 100];
                        int bytesRead = 0;
                        string fullPathname;
                        for (string filename = indexReader.ReadLine(); (filename != null) && (filename != ""); filename = indexReader.ReadLine())
                        {
                            Program.TraceInfo("Add File " + filename);

                            fullPathname = Path.Combine(Path.GetDirectoryName(output), Path.GetFileName(filename));
                            string crc = indexReader.ReadLine();
                            if (File.Exists(fullPathname))
                            {
                                // A chunk that fails its CRC is deleted along with the partial
                                // output, so a later run has to fetch it again.
                                if (GetFileCrc(fullPathname) != crc)
                                {
                                    File.Delete(fullPathname);
                                    Program.ErrorInfo("Error in file crc");

                                    indexReader.Close();
                                    outputFile.Close();
                                    File.Delete(output);
                                    return false;
                                }


                                using (FileStream inputFile = new FileStream(fullPathname, FileMode.Open, FileAccess.Read, FileShare.None))
                                {
                                    // The buffer grows to fit a chunk larger than 100 MiB, so each
                                    // chunk is read with a single Read call.
                                    if (inputFile.Length > buffer.Length) buffer = new byte[inputFile.Length];
                                    bytesRead = inputFile.Read(buffer, 0, buffer.Length);
                                    inputFile.Close();
                                }
                                // An empty chunk is treated as corrupt and handled like a CRC
                                // failure.
                                if (bytesRead > 0)
                                {
                                    outputFile.Write(buffer, 0, bytesRead);
                                }
                                else
                                {
                                    File.Delete(fullPathname);
                                    Program.ErrorInfo("No bytes in file");

                                    indexReader.Close();
                                    outputFile.Close();
                                    File.Delete(output);
                                    return false;
                                }
                            }
                            else
                            {
                                Program.ErrorInfo("Missing file: " + fullPathname);

                                indexReader.Close();
                                outputFile.Close();
                                File.Delete(output);
                                return false;
                            }
                        }
                        outputFile.Close();
                        indexReader.Close();
                    }
                }

                combinedFileCrc = GetFileCrc(output);
                Program.TraceInfo("File " + output + " has crc " + combinedFileCrc);

                // A GetFileCrc failure returns "0x0", which never equals a computed value because
                // those always start with "0X".
                return (combinedFileCrc == indexFileCrc);

            }
            catch
            {
                Program.ErrorInfo("Exception in GatherFile");
                return false;
            }
        }

        /// <summary>
        /// Returns false without deleting anything when the original file named on the index's
        /// first line is missing beside the index; otherwise it deletes every listed chunk that
        /// exists, then the index.
        /// </summary>
        public static bool EraseSplitFiles(string index)
        {
            Program.TraceInfo("EraseSplitFiles " + index);
            try
            {
                StreamReader indexReader = new StreamReader(index);
                string firstEntry = indexReader.ReadLine();
                string firstCrc = indexReader.ReadLine();
                firstEntry = Path.Combine(Path.GetDirectoryName(index), Path.GetFileName(firstEntry));
                if (!File.Exists(firstEntry))
                {
                    indexReader.Close();
                    return false;
                }

                for (string filename = indexReader.ReadLine(); (filename != null) && (filename != ""); filename = indexReader.ReadLine())
                {
                    Program.TraceInfo("Delete File " + filename);
                    string fullPathname = Path.Combine(Path.GetDirectoryName(index), Path.GetFileName(filename));
                    // The CRC line is read only to move past it to the next chunk name.
                    string crc = indexReader.ReadLine();
                    if (File.Exists(fullPathname)) File.Delete(fullPathname);

                }
                indexReader.Close(); indexReader = null;
                File.Delete(index);
                return true;
            }
            catch
            {
                Program.ErrorInfo("Exception in EraseSplitFiles");
                return false;
            }
        }

        /// <summary>
        /// Makes up to 10 attempts one second apart, about ten seconds in all, because
        /// FileShare.None fails while another handle holds the file. Returns "0X" plus the CRC in
        /// uppercase hex without leading zeros, for example 255 gives "0XFF", or "0x0" if every
        /// attempt fails.
        /// </summary>
        public static string GetFileCrc(string filename)
        {

            for (int i = 0; i < 10; i++)
            {
                CRC32 crc32 = new CRC32();

                try
                {
                    using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        byte[] hash = crc32.ComputeHash(fileStream);
                        fileStream.Close();

                        if (i > 0)
                        {
                            Program.TraceInfo("File " + filename + " opened after " + i.ToString() + " retries.");
                        }
                        // The first four hash bytes are read in the machine's byte order to form
                        // the 32-bit value.
                        UInt32 x = BitConverter.ToUInt32(hash, 0);
                        return ("0X" + x.ToString("X"));
                    }
                }
                catch
                {
                    Thread.Sleep(1000);
                }
            }
            Program.ErrorInfo("Fail or timeout in calculation of file Crc " + filename);
            return "0x0";
        }
    }
}
