/*
 * Reads a stored experiment's encrypted XML from the compliance database, pulls HRM calibration
 * data for one experiment version, and saves a plate-run model as a new template row. Each method
 * first checks the connection and calls RetryDatabaseConnection when it is broken or the primary
 * connection is not alive, then queries or adds rows through m_complianceEntity. The load methods
 * place decrypted XML in the shared fields m_modifiableXml and m_nonModifiableXml. Exceptions go
 * through HandleDBConnectionException, whose answer decides between returning a failure value and
 * logging or throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.SqlClient;
using System.Linq;
using System.Xml;
using Agilent.AriaMx.Database;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.InstrumentDataConversion;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.PlateSetup;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Storage
{
    partial class DatabaseStorageManager
    {
        /// <summary>
        /// Method to retrieve experiment along with non-Modifiable and modifiable data
        /// </summary>
        internal bool Load(string experimentId, ref object experimentInfo, ref object objectModel,
            object currentUserDetails, ProgressBarChanges progressBarChanges, bool supressErrorEvent)
        {
            // The retry sits outside the try block, so anything RetryDatabaseConnection throws
            // reaches the caller without passing through the handler below.
            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }
            try
            {
                // A null experimentInfo passes the cast and returns false. Any other type throws
                // InvalidCastException, which the catch below handles. ExperimentDataId must be
                // set because the query filters on it.
                var compliantExperimentInfo = (ComplianceExperimentInfo)experimentInfo;
                if (compliantExperimentInfo == null || string.IsNullOrEmpty(compliantExperimentInfo.ExperimentDataId))
                    return false;

                // Rows come newest first and each one overwrites the same fields in the loop. With
                // rows at 10:00 and 09:00, the 09:00 row's values are the ones kept.
                var query = from md in m_complianceEntity.ExperimentModifiedData
                            join m in m_complianceEntity.Experiment_Master on md.ExperimentID equals m.ExperimentID
                            where (m.ExperimentID == experimentId) && (md.ExperimentDataID == compliantExperimentInfo.ExperimentDataId)
                            orderby md.ExpDateTime descending
                            select new { md.Data, md.ExperimentDataID, m.NonModifiableData, m.ExperimentName, m.Status, md.ExpDateTime, md.BaseExperimentDataID };

                progressBarChanges.ReportProgress(10);
                
                // If no row matches, these empty documents are stored in the fields and the method
                // still returns true.
                XmlDocument nonModifiableXml = new XmlDocument();
                XmlDocument modifiableXml = new XmlDocument();

                foreach (var item in query)
                {
                    if (compliantExperimentInfo == null)
                    {
                        compliantExperimentInfo = new ComplianceExperimentInfo();
                    }
                    compliantExperimentInfo.ExperimentId = experimentId;
                    compliantExperimentInfo.ExperimentName = item.ExperimentName;
                    compliantExperimentInfo.Status = (ExperimentStatus)item.Status;
                    compliantExperimentInfo.BaseExperimentDataId = item.BaseExperimentDataID;
                    // A null ExpDateTime makes .Value throw InvalidOperationException, which the
                    // catch below handles.
                    compliantExperimentInfo.Date = item.ExpDateTime.Value;
                    nonModifiableXml = DecryptDataToXml(item.NonModifiableData);
                    progressBarChanges.ReportProgress(12);
                    modifiableXml = DecryptDataToXml(item.Data);
                    compliantExperimentInfo.ExperimentDataId = item.ExperimentDataID;
                }
                progressBarChanges.ReportProgress(14);
                // The shared fields are assigned only after the whole loop succeeds, so a failure
                // part way leaves their previous contents in place.
                m_modifiableXml = modifiableXml;
                m_nonModifiableXml = nonModifiableXml;
                experimentInfo = compliantExperimentInfo;
            }
            catch (Exception exp)
            {


                // A connection error raises DatabaseStorageException only when errors are
                // suppressed. Otherwise it becomes a plain false result.
                if (HandleDBConnectionException(exp, supressErrorEvent))
                {
                    if (supressErrorEvent)
                    {
                        Logger.Log(exp);
                        throw new DatabaseStorageException(LocalizationManager.DatabaseConnectionFailed);
                    }
                    return false;
                }
                else
                {
                    Logger.Log(exp);
                    // A SqlException inner error throws only when suppressed, but an
                    // EntityCommandExecutionException inner error throws whatever the flag is.
                    if((supressErrorEvent && exp.InnerException is SqlException) || exp.InnerException is EntityCommandExecutionException)
                    {
                        throw new DatabaseStorageException(LocalizationManager.GetLocalizedString("FailToLoadExperiment"));
                    }
                    return false;
                }

            }

            return true;
        }


        /// <summary>
        /// Method to return HRMCalibrationData
        /// </summary>
        internal object GetHRMCalibrationDataFromSelectedExperiment(string experimentId, string experimentDataId,
            object userDetails)
        {
            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }
            try
            {
                // This check runs after the retry, so empty ids still cost a connection check.
                if (string.IsNullOrEmpty(experimentId) || string.IsNullOrEmpty(experimentDataId))
                    return null;

                var query = from md in m_complianceEntity.ExperimentModifiedData
                            join m in m_complianceEntity.Experiment_Master on md.ExperimentID equals m.ExperimentID
                            where (m.ExperimentID == experimentId) && (md.ExperimentDataID == experimentDataId)
                            select md.Data;

                // With no ordering, FirstOrDefault takes whichever matching row the database
                // returns first.
                m_modifiableXml = DecryptDataToXml(query.FirstOrDefault());
                // The protocol info is loaded only to pass to SaveRecentExperiment. It stays null
                // when the result has no "ProtocolInfo.xml" key.
                Dictionary<string, Object> result = GetAllObjectsAssociatedWithSingleRun(StoragePart.ProtocolInfo,
                    false, new ProgressBarChanges(m_eventAggregator, false));
                ProtocolInfo protocolInfo = null;

                if (result.ContainsKey("ProtocolInfo.xml"))
                    protocolInfo = result["ProtocolInfo.xml"] as ProtocolInfo;

                SaveRecentExperiment(experimentId, experimentDataId, protocolInfo, userDetails, false);
                // The result dictionary is reused for the calibration part. When it has no
                // "HCPOffset.xml" key, control falls through to the null return.
                result = GetAllObjectsAssociatedWithSingleRun(StoragePart.HRMCalibrationPlateData, false,new ProgressBarChanges(m_eventAggregator, false));

                if (result.ContainsKey("HCPOffset.xml"))
                    return result["HCPOffset.xml"];

            }
            catch (Exception exp)
            {

                // Every error is swallowed here, so the caller sees only a null result.
                if (!HandleDBConnectionException(exp, false))
                    Logger.Log(exp);
            }
            finally
            {
                // Reset runs on every path, including the early null return and the return from
                // inside the try.
                Reset();
            }

            return null;
        }



        /// <summary>
        /// Method to Save Template
        /// </summary>
        internal bool SaveTemplate(object objectModel, object experimentInformation, object userInfo)
        {
            // The database is not touched when the model is missing or has no plates.
            MultiPlateRunScreenSetModel multiPlateRunModel = objectModel as MultiPlateRunScreenSetModel;
            if (multiPlateRunModel == null || multiPlateRunModel.PlateCount <= 0)
            {
                return false;
            }
            // Both template documents come from the first plate only. The whole multi-plate model
            // is added below.
            SinglePlateRunScreenSetModel singlePlateRunModelModel = multiPlateRunModel[0];

            XmlDocument xmlData = GetTemplateData(singlePlateRunModelModel, true);
            XmlDocument XmlDataNonModifiable = GetTemplateData(singlePlateRunModelModel, false);


            if (IsConnectionBroken || !IsPrimaryConnectionAlive())
            {
                RetryDatabaseConnection();
            }

            try
            {
                UserDetails userDetails = userInfo as UserDetails;
                var experimentInfo = experimentInformation as ComplianceExperimentInfo;

                // The MULTI_PLATE_SETUP element is added only when the MODIFIABLE_DATA node
                // exists. Otherwise the template is saved without it.
                XmlNode node = xmlData.SelectSingleNode(MODIFIABLE_DATA);
                if (node != null)
                {
                    XmlNode multiPlateSetupNode =
                        xmlData.CreateNode(XmlNodeType.Element, MULTI_PLATE_SETUP, string.Empty);
                    node.AppendChild(multiPlateSetupNode);
                    
                    XmlDocument multiPlateSetupXml = SaveModelObject(objectModel);
                    if (multiPlateSetupXml != null)
                    {
                        // ImportNode is needed because AppendChild throws when given a node owned
                        // by another XmlDocument. The second child of the serialized document is
                        // taken, so ChildNodes[0] is left out.
                        XmlNode importNode = xmlData.ImportNode(multiPlateSetupXml.ChildNodes[1], true);
                        multiPlateSetupNode.AppendChild(importNode);
                    }
                }

                // A null experimentInfo or userDetails throws NullReferenceException here. That is
                // not a connection error, so it is logged and rethrown.
                var template = new Template_Master();
                template.CreationDateTime = DateTime.Now;
                template.Name = experimentInfo.Filename;
                template.UserName = userDetails.UserName;
                template.NonModifiableData = EncryptXmltoByteData(XmlDataNonModifiable);
                template.Data = EncryptXmltoByteData(xmlData);

                m_complianceEntity.AddToTemplate_Master(template);
                // AcceptAllChangesAfterSave commits the new row and marks the context's tracked
                // changes as accepted once the save succeeds.
                m_complianceEntity.SaveChanges(SaveOptions.AcceptAllChangesAfterSave);
            }   
            catch (Exception exp)
            {
                // Connection errors are handled and reported as false; other errors are logged and
                // rethrown.
                if (!HandleDBConnectionException(exp, false))
                {
                    Logger.Log(exp);
                    throw exp;
                }
                return false;
            }

            return true;
        }


    }
}
