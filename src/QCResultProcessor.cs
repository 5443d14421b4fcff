/*
 * Checks a Calvin result file against the thresholds in a QC configuration XML file. The outcome
 * is a list of QCEntity entries holding each measured value, its operator and limit, and an
 * overall PASS or FAIL. ExportQCResult confirms both files exist, loads the Calvin data into
 * _calvinData and checks that the array types match before GetQCResult reads the thresholds, which
 * depends on that loaded data. Every entry lives in QcEntityList, which the constructor seeds and
 * which the property setter and both methods share. Outcomes are reported through the Finished and
 * Error events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

using Zensaro.Data.Calvin;

namespace Zensaro.CytoIVD.QCHistory
{
    public class QCResultProcessor : IQCResultProcessor
    {
        #region Constant

        private const string Results_filename = "Result_filename";
        /// <summary>
        /// Id that GetQCResult searches for to find the entry that receives PASS or FAIL.
        /// </summary>
        private const string QC_Result = "QC-Result";

        #endregion

        #region Variables

        /// <summary>
        /// Set by ExportQCResult before GetQCResult runs, and GetQCResult reads its measured values
        /// from it, so these two steps must stay in this order.
        /// </summary>
        private CalvinData _calvinData;

        /// <summary>
        /// Seeded by the constructor, updated by the ResultCYCHPFilePath setter and extended by
        /// GetQCResult; ExportQCResult returns this same list object to callers.
        /// </summary>
        private List<QCEntity> QcEntityList;

        #endregion

        #region Interface Implement

        #region IQCResultProcessor Members

        public string CYCHPFilePath { get; set; }

        /// <summary>
        /// Write-only: stores the given path as the Value of the entry whose DataFrom is
        /// ResultsFileName; if no such entry is found, the value is dropped.
        /// </summary>
        public string ResultCYCHPFilePath
        {
            set
            {
                QCEntity entity = QcEntityList.Find(
                    delegate(QCEntity parameter)
                    {
                        return parameter.DataFrom == DataFrom.ResultsFileName;
                    });
                if (entity != null)
                {
                    entity.Value = value;
                }
            }
        }

        public string ChasQCConfigFilePath { get; set; }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Seeding here gives the ResultCYCHPFilePath setter its target entry before any property
        /// is set.
        /// </summary>
        public QCResultProcessor()
        {
            QcEntityList = this.GetEntitys();
        }

        #endregion

        #region Function

        /// <summary>
        /// Two fixed entries, result filename and overall QC result, both with empty values until
        /// the setter and GetQCResult fill them.
        /// </summary>
        private List<QCEntity> GetEntitys()
        {
            return new List<QCEntity>()
            {
                new QCEntity("Result Filename", Results_filename, "", TypeCode.String, DataFrom.ResultsFileName, ""),
                new QCEntity("QC Result", QC_Result, "", TypeCode.String, DataFrom.ResultsFile, ""),

            };
        }

        /// <summary>
        /// On a missing file or an array type mismatch it raises Error and returns null; on success
        /// it raises Finished, returns the shared list and hands back the configuration's threshold
        /// nodes in xmlNodeList.
        /// </summary>
        public List<QCEntity> ExportQCResult(out XmlNodeList xmlNodeList)
        {
            // An out parameter must be assigned before every return, including the early error
            // returns below.
            xmlNodeList = null;
            if (!File.Exists(this.CYCHPFilePath))
            {
                OnError(new QCReportEventArgs
                {
                    Message = String.Format(ConstResource.DxchpFileNotexist, CYCHPFilePath),
                    AppException = null,
                    FunctionInfo = (new StackTrace()).GetFrame(0).GetMethod().Name,
                });
                return null;
            }
            if (!File.Exists(this.ChasQCConfigFilePath))
            {
                OnError(new QCReportEventArgs
                {
                    Message = String.Format(ConstResource.QCconfigFileNoteexist,ChasQCConfigFilePath),
                    AppException = null,
                    FunctionInfo = (new StackTrace()).GetFrame(0).GetMethod().Name,
                });
                return null;
            }

            FileStream stream = new FileStream(CYCHPFilePath, FileMode.Open, FileAccess.Read);
            // Loads the Calvin data that the type check and GetQCResult both read, so it has to
            // come before them.
            CalvinProcessor.OpenCalvinData(stream, out _calvinData);
            string cychpArrayType, arrayType;
            // cychpArrayType is filled so the error message below can name the result file's array
            // type.
            if (!FilterHelper.CheckArrayTypeIsMatch(this._calvinData, this.CYCHPFilePath, this.ChasQCConfigFilePath, out cychpArrayType, out arrayType))
            {
                OnError(new QCReportEventArgs
                {
                    Message = string.Format(ConstResource.SelectChasqcconfig, cychpArrayType),
                    AppException = null,
                    FunctionInfo = (new StackTrace()).GetFrame(0).GetMethod().Name,
                });
                return null;
            }

            // The overall verdict reaches callers through the entry whose Id is QC_Result.
            this.GetQCResult(this.ChasQCConfigFilePath, out xmlNodeList);

            OnFinished(new QCReportEventArgs
            {
                Message = ConstResource.SaveQCHistoryDone,
                AppException = null,
                FunctionInfo = (new StackTrace()).GetFrame(0).GetMethod().Name,
            });
            return QcEntityList;
        }

        /// <summary>
        /// Walks every child of QCConfiguration/thresholds, compares the measured value with the
        /// limit, and adds a metric entry plus "-operator" and "-value" entries for each. Returns
        /// true only if every comparison held.
        /// </summary>
        private bool GetQCResult(string qccfile, out XmlNodeList xmlNode)
        {
            bool isQCPassed = true;
            bool compare = true;
            
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file refers
            // to.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(qccfile);
            XmlNodeList xmlNodeList = xmlDoc.SelectSingleNode("QCConfiguration/thresholds").ChildNodes;
            xmlNode = xmlNodeList;
            if (xmlNodeList != null)
            {
                foreach (XmlNode xmlNd in xmlNodeList)
                {
                    XmlElement xe = (XmlElement)xmlNd;
                    string paraid = xe.GetAttribute("propertyURI");
                    // The ixmelorTag attribute selects what FilterHelper.FilterIdentified reads
                    // from _calvinData; Double.Parse throws FormatException if that text is not a
                    // number.
                    Double paraValue = Double.Parse(FilterHelper.FilterIdentified(_calvinData, xe.GetAttribute("ixmelorTag")));
                    // The name is the text after the last '/': for "q/r/metric", LastIndexOf gives
                    // 3, nameStart is 4 and name is "metric". With no '/', nameStart is 0 and the
                    // whole URI is used.
                    int nameStart = paraid.LastIndexOf('/') + 1;
                    String name = paraid.Substring(nameStart, paraid.Length - nameStart);
                    // These become Ids such as "metric-operator" and "metric-value".
                    string QCoperator = name + "-operator";
                    string QCValue = name + "-value";
                    QCEntity qcEntity = new QCEntity(name, paraid, "", TypeCode.String, DataFrom.QCCONFIG, "");
                    string compareStr = xe.GetAttribute("operator");
                    double compareValue = Double.Parse(xe.GetAttribute("value"));
                    // The "-equal" and "-equals" spellings compare alike. isQCPassed only ever
                    // moves from true to false, so one failed threshold fails the whole result.
                    // For example, with greater-than 0.5 and a measured 0.4, compare becomes false
                    // and isQCPassed stays false for the rest of the loop.
                    switch (compareStr)
                    {
                        case "equals":
                            compare = (paraValue == compareValue);
                            isQCPassed = compare ? isQCPassed : false;
                            break;
                        case "greater-than":
                            compare = (paraValue > compareValue);
                            isQCPassed = compare ? isQCPassed : false;
                            break;
                        case "greater-than-equal":
                            compare = (paraValue >= compareValue);
                            isQCPassed = compare ? isQCPassed : false;
                            break;
                        case "greater-than-equals":
                            compare = (paraValue >= compareValue);
                            isQCPassed = compare ? isQCPassed : false;
                            break;
                        case "less-than":
                            compare = (paraValue < compareValue);
                            isQCPassed = compare ? isQCPassed : false;
                            break;
                        case "less-than-equal":
                            compare = (paraValue <= compareValue);
                            isQCPassed = compare ? isQCPassed : false;
                            break;
                        case "less-than-equals":
                            compare = (paraValue <= compareValue);
                            isQCPassed = compare ? isQCPassed : false;
                            break;
                        case "not-equals":
                            compare = (paraValue != compareValue);
                            isQCPassed = compare ? isQCPassed : false;
                            break;
                    }
                    // compare records this threshold's own outcome, kept apart from the overall
                    // verdict.
                    qcEntity.Compare = compare;
                    qcEntity.Value = paraValue.ToString();
                    QcEntityList.Add(qcEntity);
                    
                    // Operator and value entries are looked up by Id first, so a name seen again
                    // overwrites their Value instead of adding a second entry.
                    qcEntity = QcEntityList.Find(
                        delegate(QCEntity parameter)
                        {
                            return parameter.Id == QCoperator;
                        });
                    if (qcEntity == null)
                    {
                        QcEntityList.Add(new QCEntity(QCoperator, QCoperator, compareStr, TypeCode.String, DataFrom.QCCONFIG, ""));
                    }
                    else
                    {
                        qcEntity.Value = compareStr;
                    }
                    qcEntity = QcEntityList.Find(
                        delegate(QCEntity parameter)
                        {
                            return parameter.Id == QCValue;
                        });
                    if (qcEntity == null)
                    {
                        QcEntityList.Add(new QCEntity(QCValue, QCValue, compareValue.ToString(), TypeCode.String, DataFrom.QCCONFIG, ""));
                    }
                    else
                    {
                        qcEntity.Value = compareValue.ToString();
                    }
                }

            }
            // If no entry has Id QC_Result, the verdict is only returned, not stored.
            QCEntity qcResult = QcEntityList.Find(
                       delegate(QCEntity parameter)
                       {
                           return parameter.Id == QC_Result;
                       });
            if (qcResult != null)
            {
                qcResult.Value = isQCPassed?"PASS":"FAIL";
            }
            return isQCPassed;
        }
        #endregion

        #region Event

        public event QCReportEventHandler Finished;
        /// <summary>
        /// Raises the event only when a handler is attached; with no subscribers the call does
        /// nothing.
        /// </summary>
        private void OnFinished(QCReportEventArgs eventPara)
        {
            if (this.Finished != null)
            {
                this.Finished(this, eventPara);
            }
        }

        public event QCReportEventHandler Error;
        /// <summary>
        /// Same null check as OnFinished, so errors with no subscriber pass silently.
        /// </summary>
        private void OnError(QCReportEventArgs eventPara)
        {
            if (this.Error != null)
            {
                this.Error(this, eventPara);
            }
        }

        #endregion
    }
}
