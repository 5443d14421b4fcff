using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

using Zensaro.Data.Calvin;

using Zensaro.CytoIVD.QCHistory;

namespace Zensaro.CytoIVD.QCHistory
{
    public class QCResultProcessor : IQCResultProcessor
    {
        #region Constant

        private const string Results_filename = "Result_filename";
        private const string QC_Result = "QC-Result";

        #endregion

        #region Variables

        private CalvinData _calvinData;

        private List<QCEntity> QcEntityList;

        #endregion

        #region Interface Implement

        #region IQCResultProcessor Members

        public string CYCHPFilePath { get; set; }

        public string ResultCYCHPFilePath
        {
            set
            {
                QCEntity qeCelFilePath = QcEntityList.Find(
                    delegate(QCEntity parameter)
                    {
                        return parameter.DataFrom == DataFrom.ResultsFileName;
                    });
                if (qeCelFilePath != null)
                {
                    qeCelFilePath.Value = value;
                }
            }
        }

        public string ChasQCConfigFilePath { get; set; }

        #endregion

        #endregion

        #region Constructor

        public QCResultProcessor()
        {
            QcEntityList = this.GetEntitys();
        }

        #endregion

        #region Function

        private List<QCEntity> GetEntitys()
        {
            return new List<QCEntity>()
            {
                new QCEntity("Result Filename", Results_filename, "", TypeCode.String, DataFrom.ResultsFileName, ""),
                new QCEntity("QC Result", QC_Result, "", TypeCode.String, DataFrom.ResultsFile, ""),

            };
        }

        public List<QCEntity> ExportQCResult(out XmlNodeList xmlNodeList)
        {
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
            CalvinProcessor.OpenCalvinData(stream, out _calvinData);
            string s1, s2;
            if (!FilterHelper.CheckArrayTypeIsMatch(this._calvinData, this.CYCHPFilePath, this.ChasQCConfigFilePath, out s1, out s2))
            {
                OnError(new QCReportEventArgs
                {
                    Message = string.Format(ConstResource.SelectChasqcconfig, s1),
                    AppException = null,
                    FunctionInfo = (new StackTrace()).GetFrame(0).GetMethod().Name,
                });
                return null;
            }

            this.GetQCResult(this.ChasQCConfigFilePath, out xmlNodeList);

            OnFinished(new QCReportEventArgs
            {
                Message = ConstResource.SaveQCHistoryDone,
                AppException = null,
                FunctionInfo = (new StackTrace()).GetFrame(0).GetMethod().Name,
            });
            return QcEntityList;
        }

        private bool GetQCResult(string qccfile, out XmlNodeList xmlNode)
        {
            bool ret_bool = true;
            bool ret_bool1 = true;
            
            XmlDocument xmlDoc = new XmlDocument();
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
                    Double paraValue = Double.Parse(FilterHelper.FilterIdentified(_calvinData, xe.GetAttribute("ixmelorTag")));
                    int aa = paraid.LastIndexOf('/') + 1;
                    String name = paraid.Substring(aa, paraid.Length - aa);
                    string QCoperator = name + "-operator";
                    string QCValue = name + "-value";
                    QCEntity qEnitiy = new QCEntity(name, paraid, "", TypeCode.String, DataFrom.QCCONFIG, "");
                    string compareStr = xe.GetAttribute("operator");
                    double compareValue = Double.Parse(xe.GetAttribute("value"));
                    switch (compareStr)
                    {
                        case "equals":
                            ret_bool1 = (paraValue == compareValue);
                            ret_bool = ret_bool1 ? ret_bool : false;
                            break;
                        case "greater-than":
                            ret_bool1 = (paraValue > compareValue);
                            ret_bool = ret_bool1 ? ret_bool : false;
                            break;
                        case "greater-than-equal":
                            ret_bool1 = (paraValue >= compareValue);
                            ret_bool = ret_bool1 ? ret_bool : false;
                            break;
                        case "greater-than-equals":
                            ret_bool1 = (paraValue >= compareValue);
                            ret_bool = ret_bool1 ? ret_bool : false;
                            break;
                        case "less-than":
                            ret_bool1 = (paraValue < compareValue);
                            ret_bool = ret_bool1 ? ret_bool : false;
                            break;
                        case "less-than-equal":
                            ret_bool1 = (paraValue <= compareValue);
                            ret_bool = ret_bool1 ? ret_bool : false;
                            break;
                        case "less-than-equals":
                            ret_bool1 = (paraValue <= compareValue);
                            ret_bool = ret_bool1 ? ret_bool : false;
                            break;
                        case "not-equals":
                            ret_bool1 = (paraValue != compareValue);
                            ret_bool = ret_bool1 ? ret_bool : false;
                            break;
                    }
                    qEnitiy.Compare = ret_bool1;
                    qEnitiy.Value = paraValue.ToString();
                    QcEntityList.Add(qEnitiy);
                    
                    qEnitiy = QcEntityList.Find(
                        delegate(QCEntity parameter)
                        {
                            return parameter.Id == QCoperator;
                        });
                    if (qEnitiy == null)
                    {
                        QcEntityList.Add(new QCEntity(QCoperator, QCoperator, compareStr, TypeCode.String, DataFrom.QCCONFIG, ""));
                    }
                    else
                    {
                        qEnitiy.Value = compareStr;
                    }
                    qEnitiy = QcEntityList.Find(
                        delegate(QCEntity parameter)
                        {
                            return parameter.Id == QCValue;
                        });
                    if (qEnitiy == null)
                    {
                        QcEntityList.Add(new QCEntity(QCValue, QCValue, compareValue.ToString(), TypeCode.String, DataFrom.QCCONFIG, ""));
                    }
                    else
                    {
                        qEnitiy.Value = compareValue.ToString();
                    }
                }

            }
            QCEntity qqEnitiy = QcEntityList.Find(
                       delegate(QCEntity parameter)
                       {
                           return parameter.Id == QC_Result;
                       });
            if (qqEnitiy != null)
            {
                qqEnitiy.Value = ret_bool?"PASS":"FAIL";
            }
            return ret_bool;
        }
        #endregion

        #region Event

        public event QCReportEventHandler Finished;
        private void OnFinished(QCReportEventArgs eventPara)
        {
            if (this.Finished != null)
            {
                this.Finished(this, eventPara);
            }
        }

        public event QCReportEventHandler Error;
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
