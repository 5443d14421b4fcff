 /*
  * Builds one row of a QC history log. The constructor reads a column list from a QC-history XML
  * config into a shared list of QCEntity objects. The callers set the file paths and workflow
  * values, then call ExportQCReport or ExportQCResult. These fill each entity's Value from
  * array-set files, the result file opened by SmartResultFileReader, the machine name and a QC
  * threshold config, and judge each threshold as pass or fail. Both export methods raise Error and
  * return null on the first missing file or array-type mismatch. SaveQCReport appends the values
  * as a tab-separated row, writing a version line and header row first if the log is new, and
  * LoadQCReport reads the log back as text.
  */
 using System;
using System.Collections.Generic;
using System.Xml;
using Zensaro.Calvin.ArraySetIO;
using System.Linq;

namespace Zensaro.CytoIVD.QCHistory
{
	public class QCReportProcessor:IQCReportProcessor
	{
		/// <summary>
		/// One threshold row from the QC config, paired with the value read from the result file
		/// for the same tag; GetQCResult builds these into a dictionary keyed by tag.
		/// </summary>
		private class QCThresholdInfo
		{
			public string IxmelorTag{ get; set; }
			public string Operator{ get; set; }
			public string Threshold{ get; set; }
			public string ValueInResultFile{ get; set; }

		}
		#region Const varibles defined 
		//qchistoryparameters parameter specific name
		private const string QCType="qcpType";
		private const string FileFormat="fileFormat";
		private const string ArrayType="arrayType";
		private const string Results_filename = "Result_filename";
		private const string Reagent_Lot_Number = "Reagent-Lot-Number";
		private const string QC_Result = "QC-Result";
		#endregion

		/// <summary>
		/// Created once by the constructor and then mutated in place by the property setters and
		/// every export step. The order of the config's ParameterSet children fixes the column
		/// order of both the header and the data rows in the saved log.
		/// </summary>
		private List<QCEntity> QcEntityList ;

		/// <summary>
		/// These wrap the export error messages; the SaveQCReport and LoadQCReport errors do not
		/// use them.
		/// </summary>
		string errPrefix=ConstResource.FailedExtractQCResult;
		string errSuffix=ConstResource.Support;
		
		string workflowName;
		string outputpath;
		#region Properities

		/// <summary>
		/// Key is an array index matched against each ARR entity's Node text, value is the file
		/// path. It is enumerated by ExportQCReport, so it must be assigned before that call.
		/// </summary>
		public List<KeyValuePair<int,string>> ArrFilePath
		{
			get;
			set;
		}

		/// <summary>
		/// get or set array required setting
		/// </summary>
		public bool ArrRequired
		{
			get;
			set;
		}
		/// <summary>
		/// get parameter ParamQCType
		/// </summary>
		public string ParamQCType 
		{
			get;
			private set;
		}
		/// <summary>
		/// get parameter ParamFileFormat
		/// </summary>
		public FileFormat ParamFileFormat
		{
			get;
			private set;
		}
		/// <summary>
		/// get parameter ParamArrayType
		/// </summary>
		public string ParamArrayType
		{
			get;
			private set;
		}

		/// <summary>
		/// Write-only: stores the path in the ResultsFileName entity, if the config has one. It
		/// does not change CYCHPFilePath, which is the path actually opened.
		/// </summary>
		public string ResultCYCHPFilePath
		{
			set
			{
				QCEntity entity = QcEntityList.Find(parameter => parameter.DataFrom == DataFrom.ResultsFileName);
				if (entity != null)
				{
					entity.Value = value;
				}
			}
		}

		public string ChasQCConfigFilePath
		{
			get;
			set;
		}
		public string QCHistoryConfigFile 
		{
			get;
			set;
		}
		public string CYCHPFilePath
		{
			get;
			set;
		}

		/// <summary>
		/// The setter mirrors the value into the WorkflowName entity, which relies on QcEntityList
		/// already being loaded by the constructor.
		/// </summary>
		public string WorkflowName
		{
			get
			{
				return workflowName;
			}
			set
			{
				workflowName = value;
				QCEntity entity = QcEntityList.Find(parameter => parameter.DataFrom == DataFrom.WorkflowName);
				if (entity != null)
				{
					entity.Value = workflowName;
				}
			}
		}
		public string OutPutPath
		{
			get
			{
				return outputpath;
			}
			set
			{
				outputpath = value;
				QCEntity entity = QcEntityList.Find(parameter => parameter.DataFrom == DataFrom.OutputPath);
				if (entity != null)
				{
					entity.Value = outputpath;
				}
			}
		}
		#endregion
		#region constructors
		/// <summary>
		/// Calvin is only the default; GetEntitysByConfiguration overwrites ParamFileFormat if the
		/// config root has a fileFormat attribute. The config is loaded here, so an unreadable file
		/// fails construction.
		/// </summary>
		public QCReportProcessor(string qchistoryconfigfilePath)
		{
			ParamFileFormat = Zensaro.CytoIVD.QCHistory.FileFormat.Calvin;
			QCHistoryConfigFile = qchistoryconfigfilePath;
			QcEntityList=GetEntitysByConfiguration(QCHistoryConfigFile);
		}
		#endregion
		#region private Functions
		/// <summary>
		/// Matching is case-insensitive through ToUpper. An empty or unrecognised Type falls back
		/// to ResultsFile, so for example both "qcconfig_threshold" and "QCConfig_Threshold" map to
		/// QCCONFIG_THRESHOLD, while a misspelt type is read from the result file.
		/// </summary>
		private DataFrom TransferDataFrom(string str)
		{
			DataFrom df = DataFrom.ResultsFile;
			switch (str.ToUpper())
			{
				case "RESULTSFILE":
					 df = DataFrom.ResultsFile;
					 break;
				case "ARR":
					 df = DataFrom.ARR;
					 break;
				case "QCCONFIG":
					df = DataFrom.QCCONFIG;
					break;
				case "QCCONFIG_THRESHOLD":
					df = DataFrom.QCCONFIG_THRESHOLD;
					break;
				case "QCCONFIG_OPERATOR":
					df = DataFrom.QCCONFIG_OPERATOR;
					break;
				case "OUTPUTPATH":
					df = DataFrom.OutputPath;
					break;
				case "WORKFLOWNAME":
					df = DataFrom.WorkflowName;
					break;
				case "RESULTSFILENAME":
					df = DataFrom.ResultsFileName;
					break;
				case "QCRESULT":
					df = DataFrom.QCResult;
					break;
				case "WORKSTATIONNAME" :
					df = DataFrom.WorkStationName;
		    		break;
				default:
				   df = DataFrom.ResultsFile;
				   break;
			}
			return df;
		}

		/// <summary>
		/// Besides returning the entities, this sets ParamQCType, ParamArrayType and
		/// ParamFileFormat from the root attributes; root attributes with other names are ignored.
		/// </summary>
		private List<QCEntity> GetEntitysByConfiguration(string qcHistoryConfigFile)
		{
			List<QCEntity> retList=new List<QCEntity>(); 
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(qcHistoryConfigFile);
			//analysis configuration xml file
			XmlNode qchistoryNode=xmlDoc.SelectSingleNode("QCHistoryParameters");
			if (qchistoryNode != null)
			{
				XmlAttributeCollection qchistoryAttributes=qchistoryNode.Attributes;
				if (qchistoryAttributes != null)
				{
                    foreach (XmlAttribute att in qchistoryAttributes)
                    {
                        switch (att.Name)
                        {
                            case QCType:
                                this.ParamQCType = att.Value;
                                break;
                            case ArrayType:
                                this.ParamArrayType = att.Value;
                                break;
                            case FileFormat:
                                this.ParamFileFormat = (Zensaro.CytoIVD.QCHistory.FileFormat)EnumUtils.EnumValueOf(att.Value, typeof(Zensaro.CytoIVD.QCHistory.FileFormat), true);
                                break;
                        }
                    }
				}
			}
				
				// Each child of ParameterSet becomes one entity in document order, starting with
				// an empty value and a string type code.
				XmlNodeList entityList=xmlDoc.SelectSingleNode("QCHistoryParameters/ParameterSet").ChildNodes;
				if (entityList != null)
				{
					foreach (XmlNode node in entityList)
					{
						XmlElement ele=(XmlElement)node;
						string name=ele.GetAttribute("columnName");
						string id = ele.GetAttribute("ixmelorTag");
						DataFrom dataFrom = TransferDataFrom(ele.GetAttribute("Type"));
						string nodeStr=ele.GetAttribute("node");//node use for ARR;// qcconfig return child type;
						// ARR entries without a node attribute default to "1", which targets the
						// ArrFilePath entry with key 1. Matching is by substring, so a node of
						// "1,2" is filled from both keys 1 and 2.
						if(string.IsNullOrEmpty(nodeStr)&&dataFrom==DataFrom.ARR)
						{
							nodeStr = "1";
						}
						retList.Add(new QCEntity(name, id, "", TypeCode.String, dataFrom, nodeStr));
					}
				}

			return retList;
		}

		/// <summary>
		/// When the flag is true, meaning at least one array file is missing and not required,
		/// every ARR entity is blanked, even those whose own file exists. Otherwise each listed
		/// file is parsed in turn, and a later file overwrites values set by an earlier one for the
		/// same entity.
		/// </summary>
		private void GetDataFromArr(bool ArrFileNotExistAndAllowed)
		{
			if(!ArrFileNotExistAndAllowed)
			{
				ArraySetData data = null;
				foreach(KeyValuePair<int,string>kvp in ArrFilePath)
				{
					string path = kvp.Value;
					data = new ArraySetData();
					ArraySetParser.Parse(path, data);
	
					for (int i = 0; i < data.UserAttrIterator.Count(); i++)
					{
						string str = data.UserAttrIterator.ElementAt(i).Name;
						for (int k = 0; k < QcEntityList.Count; k++)
						{
							if (QcEntityList[k].DataFrom == DataFrom.ARR)
							{
								// The attribute name and the entity Id are compared
								// case-insensitively. Attributes with no values are skipped, so
								// the entity keeps whatever value it had before. Only the first
								// value of a multi-valued attribute is used.
								if (QcEntityList[k].Node.Contains(kvp.Key.ToString())&&str.ToLower().Equals(QcEntityList[k].Id.ToLower())&& data.UserAttrIterator.ElementAt(i).UserAttrValueIterator.Any())
								{
									//prevent for NullReferenceException
									{
										QcEntityList[k].Value = data.UserAttrIterator.ElementAt(i).UserAttrValueIterator.ElementAt(0);
									}
								}
							}
						}
					}
				}
					
			}
			else
			{
				for (int k = 0; k < QcEntityList.Count; k++)
				{
					if (QcEntityList[k].DataFrom == DataFrom.ARR)
					{
						QcEntityList[k].Value = string.Empty ;
					}
				}
			}
		}

		/// <summary>
		/// Fills only the ResultsFile entities. Every ".0" in the node is rewritten to ":0" before
		/// the lookup, so "group.0" is looked up as "group:0", and "a.01" becomes "a:01".
		/// </summary>
		private void GetDataFromDxchp(SmartResultFileReader resultFileReader)
		{
			for (int i = 0; i < QcEntityList.Count; i++)
			{
				if (QcEntityList[i].DataFrom == DataFrom.ResultsFile)
				{
					string node = QcEntityList[i].Node;
					if (node != null)
					{
						node = node.Replace(".0", ":0");
					}

					QcEntityList[i].Value =
						resultFileReader.GetParameterValue(QcEntityList[i].Id, node);
				}
			}
		}

		/// <summary>
		/// The checks run in a fixed order: result file, array files, QC config, history config,
		/// then array type. The method stops at the first failure. A missing array file is only
		/// fatal when ArrRequired is set; otherwise it makes GetDataFromArr blank the array
		/// columns.
		/// </summary>
		public List<QCEntity> ExportQCReport()
		{
			bool ArrFileNotExistAndAllowed=false;
			if (!System.IO.File.Exists(CYCHPFilePath))
			{
				this.OnError(new QCReportEventArgs
		        {
					Message = errPrefix+string.Format(ConstResource.CyCHPFileNotFound,CYCHPFilePath)+errSuffix,
			        AppException = null,
			        FunctionInfo=(new System.Diagnostics.StackTrace()).GetFrame(0).GetMethod().Name
		        });
				return null;
			}
			foreach (KeyValuePair<int,string> kvp	in ArrFilePath)
			{
				if (!System.IO.File.Exists(kvp.Value))
				{
					ArrFileNotExistAndAllowed=true;
					if (ArrRequired)
					{
						this.OnError(new QCReportEventArgs
						{
							Message = errPrefix+string.Format(ConstResource.ArrFileNotFound,kvp.Value)+errSuffix,
							AppException = null,
							FunctionInfo=(new System.Diagnostics.StackTrace()).GetFrame(0).GetMethod().Name
						});
						return null;
					}
				}
			}

			if (!System.IO.File.Exists(ChasQCConfigFilePath))
			{
				this.OnError(new QCReportEventArgs
		        {
					Message = errPrefix+string.Format(ConstResource.RequirefileNotFound,ChasQCConfigFilePath)+errSuffix,
			        AppException = null,
			        FunctionInfo=(new System.Diagnostics.StackTrace()).GetFrame(0).GetMethod().Name
		        });
				return null;
			}
			if (!System.IO.File.Exists(QCHistoryConfigFile))
			{
				this.OnError(new QCReportEventArgs
		        {
					Message = errPrefix+string.Format(ConstResource.RequirefileNotFound,QCHistoryConfigFile)+errSuffix,
			        AppException = null,
			        FunctionInfo=(new System.Diagnostics.StackTrace()).GetFrame(0).GetMethod().Name
		        });
				return null;
			}  
			// The using block disposes the reader on the early return after an array-type mismatch
			// as well.
			using (SmartResultFileReader resultFileReader = new SmartResultFileReader())
			{
				resultFileReader.Open(CYCHPFilePath);
				string resultFileArrayType = resultFileReader.ArrayType;

				string chasQCConfigArrayType = FilterHelper.GetQCConfigArrayType(ChasQCConfigFilePath);

				// The array type from the result file and the one from the QC config must be equal
				// as plain strings.
				if(resultFileArrayType!=chasQCConfigArrayType)
				{
					this.OnError(new QCReportEventArgs
			        {
						Message = errPrefix+string.Format(ConstResource.RequireFileErr,ChasQCConfigFilePath)+errSuffix,
				        AppException = null,
				        FunctionInfo=(new System.Diagnostics.StackTrace()).GetFrame(0).GetMethod().Name
			        });
					return null;
				}
				
				// GetQCResult runs after the other fills. It writes values only to QCCONFIG
				// entities, sets Compare and Status on any entity whose Id is a threshold tag, and
				// writes the overall verdict into the QC-Result entity.
				GetDataFromArr(ArrFileNotExistAndAllowed);
				
				GetDataFromDxchp(resultFileReader);

				QCEntity workStationName = QcEntityList.Find(parameter => parameter.DataFrom == DataFrom.WorkStationName);
				if (workStationName != null)
				{
					workStationName.Value = Environment.MachineName;
				}

				GetQCResult(ChasQCConfigFilePath, resultFileReader);

				this.OnFinished(new QCReportEventArgs
			        {
						Message = ConstResource.ExportRequltsComplete,
				        AppException = null,
				        FunctionInfo=(new System.Diagnostics.StackTrace()).GetFrame(0).GetMethod().Name
			        });
				resultFileReader.Close();
			}

			return QcEntityList;
		}

		/// <summary>
		/// A shorter path that only refreshes the QC config columns and the verdict. Array,
		/// result-file and machine-name values stay as earlier calls or setters left them in the
		/// shared list.
		/// </summary>
		public List<QCEntity> ExportQCResult()
		{
			if (!System.IO.File.Exists(CYCHPFilePath))
			{
				this.OnError(new QCReportEventArgs
		        {
					Message = errPrefix+string.Format(ConstResource.ResultFileNotFound,CYCHPFilePath)+errSuffix,
			        AppException = null,
			        FunctionInfo=(new System.Diagnostics.StackTrace()).GetFrame(0).GetMethod().Name
		        });
				return null;
			}
			if (!System.IO.File.Exists(ChasQCConfigFilePath))
			{
				this.OnError(new QCReportEventArgs
		        {
					Message = errPrefix+string.Format(ConstResource.RequirefileNotFound,ChasQCConfigFilePath)+errSuffix,
			        AppException = null,
			        FunctionInfo=(new System.Diagnostics.StackTrace()).GetFrame(0).GetMethod().Name
		        });   
				return null;
			}
			using (SmartResultFileReader resultFileReader = new SmartResultFileReader())
			{
				resultFileReader.Open(CYCHPFilePath);
				string resultFileArrayType = resultFileReader.ArrayType;

				string chasQCConfigArrayType = FilterHelper.GetQCConfigArrayType(ChasQCConfigFilePath);

				if (resultFileArrayType != chasQCConfigArrayType)
				{
					this.OnError(new QCReportEventArgs
					{
						Message = errPrefix+string.Format(ConstResource.RequireFileErr,ChasQCConfigFilePath)+errSuffix,
						AppException = null,
						FunctionInfo = (new System.Diagnostics.StackTrace()).GetFrame(0).GetMethod().Name
					});
					return null;
				}
				GetQCResult(ChasQCConfigFilePath, resultFileReader);

				this.OnFinished(new QCReportEventArgs
				{
					Message = ConstResource.ExportRequltsComplete,
					AppException = null,
					FunctionInfo = (new System.Diagnostics.StackTrace()).GetFrame(0).GetMethod().Name
				});
			}
			return QcEntityList;
		}

		/// <summary>
		/// qcPath may hold a {0} placeholder that takes the content version, for example
		/// "QCHistory_{0}.txt" with version "2" becomes "QCHistory_2.txt". With an empty version
		/// the path is used unchanged. It returns true and raises Finished even when datasource is
		/// null or empty and no row is written.
		/// </summary>
		public bool SaveQCReport(string qcPath, List<QCEntity> datasource)
		{
			string contentVersion = GetQCHistoryLogContentVersion();
			if (!string.IsNullOrEmpty(contentVersion))
			{
				qcPath = string.Format(qcPath, contentVersion);
			}

			string dirName = System.IO.Path.GetDirectoryName(qcPath);

			if (!System.IO.Directory.Exists(dirName))
			{
				this.OnError(new QCReportEventArgs
				{
					Message = string.Format(ConstResource.NotFoundFile, dirName),
					AppException = null,
					FunctionInfo = (new System.Diagnostics.StackTrace()).GetFrame(0).GetMethod().Name
				});
				return false;
			}
			// Must run before the append so a new file starts with the version line and header.
			CheckIsFirstWrite(qcPath, datasource, contentVersion);
			if (datasource!=null&&datasource.Count>0)
			{
				string strContent = string.Empty;
				// OpenOrCreate plus a seek to the end makes each call append one row after any
				// existing content.
				using (System.IO.FileStream fs = new System.IO.FileStream(qcPath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite))
				{
					System.IO.StreamWriter rw = new System.IO.StreamWriter(fs, System.Text.Encoding.Unicode);
					rw.Flush();
					rw.BaseStream.Seek(0, System.IO.SeekOrigin.End);
					strContent = string.Empty;

					// Every value is followed by a tab, so a row with three values ends with a
					// trailing tab, the same shape as the header row.
					for (int i = 0; i < datasource.Count; i++)
					{
						strContent += string.Format("{0}\t", datasource[i].Value);
					}
					rw.WriteLine(strContent);
					rw.Flush();
					rw.Dispose();
					fs.Close();
				}
			}
			this.OnFinished(new QCReportEventArgs
			{
				Message = ConstResource.SaveQCHistoryDone,
				AppException = null,
				FunctionInfo = (new System.Diagnostics.StackTrace()).GetFrame(0).GetMethod().Name
			});
			return true;
		}

		/// <summary>
		/// Rereads the history config on every save and returns the root's contentVersion value, or
		/// an empty string when that value is empty.
		/// </summary>
		private string GetQCHistoryLogContentVersion()
		{
			string contentVersion = string.Empty;

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(this.QCHistoryConfigFile);
			if (!string.IsNullOrEmpty(xmlDoc.SelectSingleNode("QCHistoryParameters").Attributes["contentVersion"].Value))
			{
				contentVersion = xmlDoc.SelectSingleNode("QCHistoryParameters").Attributes["contentVersion"].Value;
			}
			return contentVersion;
		}

		/// <summary>
		/// Lines are rejoined with CRLF, so the result ends with a line break whatever the file's
		/// own endings were. A missing file raises Error and returns an empty string, not null.
		/// </summary>
		public string LoadQCReport(string qcPath)
		{
			if (System.IO.File.Exists(qcPath))
			{
				System.IO.FileStream fs = new System.IO.FileStream(qcPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				System.IO.StreamReader sr = new System.IO.StreamReader(fs, System.Text.Encoding.Default);
				string strLine;
				string strContent = string.Empty;
				while ((strLine = sr.ReadLine()) != null)
				{
					strContent += strLine + "\r\n";
				}
				sr.Close();
				fs.Close();
				return strContent;
			}
			else
			{
				this.OnError(new QCReportEventArgs
				{
					Message = string.Format(ConstResource.CheckQCHistroyFile, qcPath),
					AppException = null,
					FunctionInfo = (new System.Diagnostics.StackTrace()).GetFrame(0).GetMethod().Name

				});
				return string.Empty;
			}
		}

		/// <summary>
		/// Each thresholds child with a non-empty ixmelorTag is read from the result file using its
		/// node attribute unchanged, with no ".0" rewrite as in GetDataFromDxchp. A duplicate tag
		/// makes Dictionary.Add throw. Thresholds with no matching entity Id are never judged and
		/// do not affect the verdict.
		/// </summary>
		private bool GetQCResult(string qccfile, SmartResultFileReader resultFileReader)
		{
			bool isQCPassed = true;
			bool compare = true;
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(qccfile);
			XmlNodeList thresholds = xmlDoc.SelectSingleNode("QCConfiguration/thresholds").ChildNodes;
			if (thresholds != null)
			{
				Dictionary<string, QCThresholdInfo> qcConfigInfo = new Dictionary<string, QCThresholdInfo>();

				foreach (XmlNode node in thresholds)
				{
					XmlElement ele = (XmlElement)node;
					string id = ele.GetAttribute("ixmelorTag");
					if (!string.IsNullOrEmpty(id))
					{
						string group = ele.GetAttribute("node");
						string val = resultFileReader.GetParameterValue(id, group);
						string op = ele.GetAttribute("operator");
						string value = ele.GetAttribute("value");

						qcConfigInfo.Add(id, new QCThresholdInfo { IxmelorTag = id, Operator = op, Threshold = value, ValueInResultFile = val });
					}
				}

				for (int i = 0; i < QcEntityList.Count; i++)
				{
					if (qcConfigInfo.ContainsKey(QcEntityList[i].Id))
					{
						QCThresholdInfo info = qcConfigInfo[QcEntityList[i].Id];

						if (QcEntityList[i].DataFrom == DataFrom.QCCONFIG_OPERATOR)
						{
							QcEntityList[i].Value = info.Operator;
						}
						else if (QcEntityList[i].DataFrom == DataFrom.QCCONFIG_THRESHOLD)
						{
							QcEntityList[i].Value = info.Threshold;
						}
						else if (QcEntityList[i].DataFrom == DataFrom.QCCONFIG)
						{
							QcEntityList[i].Value = info.ValueInResultFile;
						}

						// A non-numeric result value becomes NaN, so every numeric comparison is
						// false and that entity fails. A threshold that does not parse stays 0.
						// For example, value "0.35" with threshold "0.3" under "less-than" gives
						// 0.35 < 0.3, which is false, so the entity is Failed.
						double doubleval = 0;
						if (!double.TryParse(info.ValueInResultFile, out doubleval))
							doubleval = double.NaN;
						double doublethres = 0;
						double.TryParse(info.Threshold, out doublethres);

						// "equals" and "not-equals" compare the raw strings, so "1.0" and "1" are
						// unequal. Both spellings of the inclusive operators behave the same way.
						// An unlisted operator never clears isQCPassed.
						switch (info.Operator)
						{
							case "equals":
								compare = (info.ValueInResultFile == info.Threshold);
								if (!compare)
									isQCPassed = false;
								break;
							case "greater-than":
								compare = (doubleval > doublethres);
								if (!compare)
									isQCPassed = false;
								break;
							case "greater-than-equal":
								compare = (doubleval >= doublethres);
								if (!compare)
									isQCPassed = false;
								break;
							case "greater-than-equals":
								compare = (doubleval >= doublethres);
								if (!compare)
									isQCPassed = false;
								break;
							case "less-than":
								compare = (doubleval < doublethres);
								if (!compare)
									isQCPassed = false;
								break;
							case "less-than-equal":
								compare = (doubleval <= doublethres);
								if (!compare)
									isQCPassed = false;
								break;
							case "less-than-equals":
								compare = (doubleval <= doublethres);
								if (!compare)
									isQCPassed = false;
								break;
							case "not-equals":
								compare = (info.ValueInResultFile != info.Threshold);
								if (!compare)
									isQCPassed = false;
								break;
							default:
								break;
						}

						// Set on every entity whose Id matches the tag, whatever its DataFrom, so
						// the operator, threshold and value columns of one tag all carry the same
						// status.
						QcEntityList[i].Compare = compare;
						QcEntityList[i].Status = (compare ? "Pass" : "Failed");
					}
				}
			}

			// The verdict goes only to an entity with Id "QC-Result" and type QCCONFIG. It is PASS
			// when no matched threshold failed, which includes the case of an empty thresholds
			// list.
			QCEntity qcResult = QcEntityList.Find(parameter => ((parameter.Id == QC_Result) && (parameter.DataFrom ==
										   DataFrom.QCCONFIG)));
			if (qcResult != null)
			{
				qcResult.Value = isQCPassed ? "PASS" : "FAIL";
			}
			return isQCPassed;
		}

		/// <summary>
		/// Acts only when datasource is non-null and the file does not exist yet, so a non-null but
		/// empty list still creates a header-only file. The first line is the version formatted
		/// from a resource string, and the second is the entity Names, each followed by a tab.
		/// </summary>
		private void CheckIsFirstWrite(string strFilePath, List<QCEntity> datasource, string contentversion)
		{
			if (datasource != null && !System.IO.File.Exists(strFilePath))
			{
				string strContent = string.Empty;
				using (System.IO.FileStream fs = new System.IO.FileStream(strFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite))
				{
					System.IO.StreamWriter rw = new System.IO.StreamWriter(fs, System.Text.Encoding.Unicode);
					rw.Flush();
					rw.BaseStream.Seek(0, System.IO.SeekOrigin.End);

					foreach (QCEntity item in datasource)
					{
						strContent += string.Format("{0}\t", item.Name);
					}
					rw.WriteLine(ConstResource.QCHistoryLogContentVersion, contentversion);
					rw.WriteLine(strContent, System.Text.Encoding.Unicode);
					rw.Flush();
					rw.Dispose();
					fs.Close();
				}
			}
		}

		#endregion

		#region event handle

		public event QCReportEventHandler Finished;
	
		/// <summary>
		/// Raised synchronously on the calling thread; with no subscribers it does nothing.
		/// </summary>
		private void OnFinished(QCReportEventArgs eventPara)
		{
			if (this.Finished != null)
				this.Finished(this, eventPara);
		}

		public event QCReportEventHandler Error;
	
		/// <summary>
		/// Error is the only place a caller learns why an export returned null or a save returned
		/// false, since no exception carries that reason.
		/// </summary>
		private void OnError(QCReportEventArgs eventPara)
		{
			if (this.Error != null)
				this.Error(this, eventPara);
		}
		
		#endregion
	}
}
