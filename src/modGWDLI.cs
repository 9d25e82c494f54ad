/*
 * Reads command-line options, connects to a domain through the AdminTypeLibrary admin COM object,
 * then applies membership changes listed in a comma-separated import file. Main calls CheckArgs to
 * fill a ParamStruct and validates it. It then calls ConnectToDomain, which stores the connected
 * system object in the static gSystem, and only after that calls LoadData, which relies on gSystem
 * being set. LoadData treats each line as member,list,action, looks both objects up by
 * distinguished name, and adds or removes the membership. It reports each record to the console
 * and an optional log file, and returns "Success" or an error message that Main prints.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;

namespace GWDLI
{
    static class modGWDLI
    {
        /// <summary>
        /// Set by ConnectToDomain and read by LoadData for user and list lookups, so it must be
        /// connected before LoadData runs.
        /// </summary>
        public static AdminTypeLibrary.System gSystem;
        /// <summary>
        /// Cached by ConnectToDomain as the domain that gSystem connected to.
        /// </summary>
        public static AdminTypeLibrary.Domain gDomain;
        public static bool blnConnectFlag = false;

        [STAThread]
        public static void Main(string[] CmdArgs)
        {
            bool blnErrorFlag = false;
            string tmpString = "";
            ParamStruct Params;

            Console.WriteLine();
            // Prints the major.minor version and build number, read from the file version resource
            // of the running assembly.
            Console.WriteLine("GroupWise Distribution List Import (GWDLI) Version " + System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileMajorPart + "." + System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileMinorPart + "  Build: " + System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileBuildPart);
            Console.WriteLine();

            Params = CheckArgs(CmdArgs);


            // CheckArgs leaves absent options as empty strings, so an empty value means the flag
            // was missing or had no value after it. Both checks run before returning, so every
            // missing required option is reported at once.
            if (Operators.CompareString(Params.DomainPath, "", false) == 0)
            {
                Console.WriteLine("ERROR: Domain Path Missing");
                blnErrorFlag = true;
            }
            if (Operators.CompareString(Params.ImportFile, "", false) == 0)
            {
                Console.WriteLine("ERROR: Import File Name Missing");
                blnErrorFlag = true;
            }

            // Usage is printed after a validation error, and also when the -d value is exactly
            // "Help" (a case-sensitive compare).
            if (blnErrorFlag | (Operators.CompareString(Params.DomainPath, "Help", false) == 0))
            {
                Console.WriteLine();
                Console.WriteLine("Command Line Format:");
                Console.WriteLine();
                Console.WriteLine("GWDLI -d [domainpath] -f [filename] -l [filename] -c");
                Console.WriteLine();
                Console.WriteLine("Parameters:");
                Console.WriteLine("-d [path]\tPath to Domain Directory - REQUIRED");
                Console.WriteLine("-f [filename]\tImport File - REQUIRED");
                Console.WriteLine("-l [filename]\tError Log File");
                Console.WriteLine("-c \t\tContinue on Error");
                Console.WriteLine();
                Console.WriteLine("GWDLI Written By: Jordan Reed (jordan@reedsoft.example)");
                Console.WriteLine();
            }

            if (blnErrorFlag)
            {
                return;
            }

            Console.WriteLine("Domain Path: " + Params.DomainPath);
            Console.WriteLine("File Path: " + Params.ImportFile);
            if (Operators.CompareString(Params.LogFile, "", false) == 0)
            {
                Console.WriteLine("Error Log File: None Specified, Logging Disabled");
            }
            else
            {
                Console.WriteLine("Error Log File: " + Params.LogFile);
            }

            if (Params.IgnoreErrors)
            {
                Console.WriteLine("Do Not Halt on Errors");
            }
            else
            {
                Console.WriteLine("Halt on Errors");
            }

            Console.WriteLine();


            // The connection has to succeed first, because LoadData dereferences gSystem.
            if (!ConnectToDomain(Params.DomainPath))
            {
                Console.WriteLine("ERROR: No Domain Connection, Cannot Continue!");
                return;
            }

            Console.WriteLine("Connected to GroupWise Domain: " + gSystem.ConnectedDomain.Name);
            Console.WriteLine();

            // LoadData signals success only with the exact string "Success"; any other value is
            // its error text.
            tmpString = LoadData(Params);
            if (Operators.CompareString(tmpString, "Success", false) != 0)
            {
                Console.WriteLine();
                Console.WriteLine("ERROR: " + tmpString);
                return;
            }
        }

        /// <summary>
        /// Scans the arguments left to right. A flag with a value consumes two entries and anything
        /// else consumes one; flags are matched after ToLower, and unknown tokens are skipped.
        /// Example: "-D dom -c extra" gives DomainPath "dom" and IgnoreErrors true, and ignores
        /// "extra".
        /// </summary>
        public static ParamStruct CheckArgs(string[] CmdArgs)
        {
            int i = 0;
            ParamStruct tmpStruct;
            // Every field of the struct local is assigned here, as C# definite assignment requires
            // before the struct can be returned.
            tmpStruct.DomainPath = "";
            tmpStruct.ImportFile = "";
            tmpStruct.LogFile = "";
            tmpStruct.IgnoreErrors = false;

            while (i < CmdArgs.Length)
            {
                try
                {
                    string arg = CmdArgs[i].ToLower();
                    switch (arg)
                    {
                        case "-d":
                            // A trailing -d with no value stops parsing and returns what has been
                            // gathered so far, so later arguments are not read. A trailing -f does
                            // the same, while a trailing -l is simply skipped.
                            if (i < (CmdArgs.Length - 1))
                            {
                                tmpStruct.DomainPath = CmdArgs[i + 1];
                                i = i + 2;
                            }
                            else
                            {
                                return tmpStruct;
                            }
                            break;
                        case "-f":
                            if (i < (CmdArgs.Length - 1))
                            {
                                tmpStruct.ImportFile = CmdArgs[i + 1];
                                // A path that starts with a backslash is joined to the current
                                // directory by plain concatenation: "\list.csv" run from "C:\work"
                                // becomes "C:\work\list.csv".
                                if (tmpStruct.ImportFile.IndexOf("\\") == 0)
                                {
                                    tmpStruct.ImportFile = Environment.CurrentDirectory + tmpStruct.ImportFile;
                                }

                                i = i + 2;
                            }
                            else
                            {
                                return tmpStruct;
                            }
                            break;
                        case "-l":
                            if (i < (CmdArgs.Length - 1))
                            {
                                tmpStruct.LogFile = CmdArgs[i + 1];
                                i = i + 2;
                            }
                            else
                            {
                                i = i + 1;
                            }
                            break;
                        case "-c":
                            tmpStruct.IgnoreErrors = true;
                            i = i + 1;
                            break;
                        default:
                            i = i + 1;
                            break;
                    }
                }
                catch (Exception)
                {
                    Console.WriteLine("ERROR: Invalid Command Line Arguments");
                }
            }

            return tmpStruct;
        }

        /// <summary>
        /// Creates the admin COM object by ProgID, connects it to the domain directory path and
        /// caches the connected domain. Any exception from creating or connecting is reported as
        /// false.
        /// </summary>
        public static bool ConnectToDomain(string DomainPath)
        {
            bool functionReturnValue = false;
            try
            {
                gSystem = (AdminTypeLibrary.System)Interaction.CreateObject("NovellGroupWareAdmin");
                gSystem.Connect(DomainPath);
                gDomain = gSystem.ConnectedDomain;
                functionReturnValue = true;
            }
            catch (Exception)
            {
                functionReturnValue = false;
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Returns "Success" once the whole file has been processed, or the message of the error
        /// that stopped it. When IgnoreErrors is false, the first failed record ends processing and
        /// the method returns "&lt;message&gt; on record N".
        /// </summary>
        public static string LoadData(ParamStruct Params)
        {
            string functionReturnValue = null;
            System.IO.StreamWriter LogFile = default(System.IO.StreamWriter);
            string iLine = null;
            int i = 0;
            int recCount = 0;
            string Email = "";
            string DistList = "";
            string Action = "";
            recCount = 0;
            int errCount = 0;
            // LogFile stays null when no log path was given; each later write and close is guarded
            // by the same empty-string test.
            if (Operators.CompareString(Params.LogFile, "", false) != 0)
            {
                LogFile = new System.IO.StreamWriter(Params.LogFile);
            }

            try
            {
                int j = 0;
                string tempStr;
                AdminTypeLibrary.AdminObject tempObj;
                AdminTypeLibrary.DistributionList tempDist;
                AdminTypeLibrary.DLMember tempMember;
                AdminTypeLibrary.DLMembers tempMembers;
                int lineCount = 0;
                System.IO.StreamReader ImportFile = new System.IO.StreamReader(Params.ImportFile);
                while (ImportFile.Peek() >= 0)
                {
                    iLine = ImportFile.ReadLine();
                    // lineCount counts every physical line, for bad-record reports, while recCount
                    // counts only the lines that contain a comma.
                    lineCount = lineCount + 1;
                    if (Strings.InStr(iLine, ",", CompareMethod.Binary) > 0)
                    {
                        // Splits on commas by repeatedly taking the text before the first comma
                        // and dropping it; Mid and InStr are 1-based, and i tracks the field
                        // number. Trace "jsmith,Sales,add": Email becomes "jsmith" with
                        // "Sales,add" left over, then DistList becomes "Sales" with "add" left
                        // over, and the loop ends with i = 3.
                        j = Strings.InStr(iLine, ",", CompareMethod.Binary);
                        i = 1;
                        while (j > 0)
                        {
                            tempStr = Strings.Mid(iLine, 1, j - 1);
                            switch (i)
                            {
                                case 1:
                                    Email = tempStr;
                                    break;
                                case 2:
                                    DistList = tempStr;
                                    break;
                                case 3:
                                    Action = tempStr;
                                    break;
                            }
                            i = i + 1;
                            iLine = Strings.Mid(iLine, j + 1);
                            j = Strings.InStr(iLine, ",", CompareMethod.Binary);
                        }

                        // The text after the last comma is field number i, so with three fields it
                        // becomes Action. Fields past the third are never stored.
                        switch (i)
                        {
                            case 2:
                                DistList = iLine;
                                break;
                            case 3:
                                Action = iLine;
                                break;
                        }

                        try
                        {
                            recCount = recCount + 1;
                            // The list is looked up before the member, so a missing list fails the
                            // record before any member lookup happens.
                            tempDist = gSystem.DistributionLists.ItemByDN(DistList, Type.Missing);
                            // The member name is tried as a user first and, if that throws, as a
                            // distribution list, which lets lists be nested. If both lookups fail,
                            // the second exception goes to the record's catch.
                            try
                            {
                                tempObj = (AdminTypeLibrary.AdminObject)gSystem.Users.ItemByDN(Email, Type.Missing);
                            }
                            catch (Exception)
                            {
                                tempObj = (AdminTypeLibrary.AdminObject)gSystem.DistributionLists.ItemByDN(Email, Type.Missing);
                            }

                            tempMembers = tempDist.Membership;
                            // Action is matched case-insensitively. "add" creates and commits a
                            // new membership entry, while "remove" finds the existing entry for
                            // the object and deletes it.
                            if (Operators.CompareString(Strings.LCase(Action), "add", false) == 0)
                            {
                                tempMember = tempMembers.Add(tempObj, Type.Missing, Type.Missing);
                                tempMember.Commit();
                            }
                            else if (Operators.CompareString(Strings.LCase(Action), "remove", false) == 0)
                            {
                                tempMember = tempMembers.Item(tempObj, Type.Missing);
                                tempMember.Delete();
                            }
                            else
                            {
                                throw new Exception("Error Unknown Action");
                            }

                            Console.WriteLine(recCount.ToString() + " " + Email + "," + DistList + "," + Action);
                        }
                        catch (Exception ex2)
                        {
                            errCount = errCount + 1;
                            // Errors are sorted by the exact message text from the admin library,
                            // and two known messages get friendlier wording. The console line is
                            // numbered by record count, but the log line is numbered by error
                            // count.
                            switch (ex2.Message)
                            {
                                case "Distribution list not found":
                                    Console.WriteLine(recCount.ToString() + " " + Email + "," + DistList + "," + Action + " - " + "Object Not Found");
                                    if (Operators.CompareString(Params.LogFile, "", false) != 0)
                                    {
                                        LogFile.WriteLine(errCount.ToString() + " " + Email + "," + DistList + "," + Action + " - " + "Object Not Found");
                                    }
                                    if (Params.IgnoreErrors)
                                    {
                                        // This break leaves only the switch, so processing goes on
                                        // with the next line of the import file.
                                        break;
                                    }
                                    Console.WriteLine();
                                    // Both files are closed before the early return so the log
                                    // contents are written out.
                                    ImportFile.Close();
                                    if (Operators.CompareString(Params.LogFile, "", false) != 0)
                                    {
                                        LogFile.Close();
                                    }
                                    functionReturnValue = ex2.Message + " on record " + recCount.ToString();
                                    return functionReturnValue;

                                case "Error adding object to DLMembers collection":
                                    Console.WriteLine(recCount.ToString() + " " + Email + "," + DistList + "," + Action + " - " + "Error adding (may already be a member)");
                                    if (Operators.CompareString(Params.LogFile, "", false) != 0)
                                    {
                                        LogFile.WriteLine(errCount.ToString() + " " + Email + "," + DistList + "," + Action + " - " + "Error adding (may already be a member)");
                                    }
                                    if (Params.IgnoreErrors)
                                    {
                                        break;
                                    }
                                    Console.WriteLine();
                                    ImportFile.Close();
                                    if (Operators.CompareString(Params.LogFile, "", false) != 0)
                                    {
                                        LogFile.Close();
                                    }
                                    functionReturnValue = ex2.Message + " on record " + recCount.ToString();
                                    return functionReturnValue;

                                default:
                                    // Any other failure, including the unknown-action exception
                                    // thrown above, is reported with its raw message.
                                    Console.WriteLine(recCount.ToString() + " " + Email + "," + DistList + "," + Action + " - " + ex2.Message);
                                    if (Operators.CompareString(Params.LogFile, "", false) != 0)
                                    {
                                        LogFile.WriteLine(errCount.ToString() + " " + Email + "," + DistList + "," + Action + " - " + ex2.Message);
                                    }

                                    if (!Params.IgnoreErrors)
                                    {
                                        Console.WriteLine();
                                        ImportFile.Close();
                                        if (Operators.CompareString(Params.LogFile, "", false) != 0)
                                        {
                                            LogFile.Close();
                                        }
                                        functionReturnValue = ex2.Message + " on record " + recCount.ToString();
                                        return functionReturnValue;
                                    }
                                    break;
                            }
                        }

                        iLine = "";
                    }
                    else if (Operators.CompareString(iLine, "", false) != 0)
                    {
                        // Non-empty lines with no comma are reported as bad records and are
                        // counted in neither recCount nor errCount; blank lines are skipped
                        // silently.
                        Console.WriteLine("BAD RECORD, LINE #" + lineCount.ToString());
                        if (Operators.CompareString(Params.LogFile, "", false) != 0)
                        {
                            LogFile.WriteLine("BAD RECORD, LINE #" + lineCount.ToString());
                        }
                    }
                }
                ImportFile.Close();
                Console.WriteLine();
                // The summary totals cover only comma-containing records and the errors among
                // them.
                Console.WriteLine("Total Entries: " + recCount.ToString() + " Errors: " + errCount.ToString());
                Console.WriteLine();
                if (Operators.CompareString(Params.LogFile, "", false) != 0)
                {
                    LogFile.Close();
                }

                functionReturnValue = "Success";

            }
            catch (Exception ex3)
            {
                // Failures outside a single record's handling, such as the import file failing to
                // open or read, land here. The log is closed and the exception message is returned
                // in place of "Success".
                if (Operators.CompareString(Params.LogFile, "", false) != 0)
                {
                    LogFile.Close();
                }
                functionReturnValue = ex3.Message;
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Holds the parsed options, where an empty string means that option was not supplied.
        /// </summary>
        public struct ParamStruct
        {
            public string DomainPath;
            public string ImportFile;
            public string LogFile;
            public bool IgnoreErrors;
        }



    }
}
