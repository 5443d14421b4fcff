/*
 * Configures a QC report processor from seven command-line arguments, exports the report, saves it
 * to the log path and prints the log read back from that path, while its events print error and
 * completion messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zensaro.CytoIVD.QCHistory;

namespace Zensaro.CytoIVD.QCHistory.Example
{
    /// <summary>
    /// Export a QC report, append it to the QC history log and print the log.
    /// Arguments: qchistory-config result-file qc-config arr-file workflow-name output-path log-path
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 7)
            {
                Console.Error.WriteLine("usage: Example qchistory-config result-file qc-config arr-file workflow-name output-path log-path");
                return 2;
            }
            QCReportProcessor processor = new QCReportProcessor(args[0]);
            processor.Error += (sender, e) => Console.WriteLine("Error: " + e.Message);
            processor.Finished += (sender, e) => Console.WriteLine("Finished: " + e.Message);
            processor.CYCHPFilePath = args[1];
            // Only the file name of the result path is kept, without its directory.
            processor.ResultCYCHPFilePath = Path.GetFileName(args[1]);
            processor.ChasQCConfigFilePath = args[2];
            // One arr file is passed, keyed by 1.
            processor.ArrFilePath = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(1, args[3]) };
            processor.WorkflowName = args[4];
            processor.OutPutPath = args[5];

            List<QCEntity> report = processor.ExportQCReport();
            // A null report ends the run with exit code 1, before anything is saved or printed.
            if (report == null)
            {
                return 1;
            }
            processor.SaveQCReport(args[6], report);
            Console.Write(processor.LoadQCReport(args[6]));
            return 0;
        }
    }
}
