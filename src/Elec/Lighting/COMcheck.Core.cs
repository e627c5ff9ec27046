/*
 * Opens a lighting database and a CXL or XML file for one export run, and reports the outcome to
 * the user in message boxes. The LISP entry point UpdateWeb reads the two paths, builds a
 * COMcheck, calls Export and then disposes the object, which closes the connection held in DbElec.
 * The constructor does not throw for a missing file or an unknown extension; it stores the problem
 * in _errorMessage, so callers check HasError and IsXmlLoaded before exporting. StepDescription
 * tracks the step in progress so that a failure message can name it.
 */
#region Namespaces

using Autodesk.AutoCAD.DatabaseServices;
using DorleRa.DB.Electrical;
using DorleRa.Utilities.Lisp;
using DorleRa.Utilities.Xml;
using Jet64Lib;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

#endregion

namespace DorleRa.Elec.Lighting
{
    partial class COMcheck : IDisposable
    {
        #region Properties

        public string DatabaseFilePath { get; set; }
        public bool IsCxlFile => _isCxlFile;
        public XmlHelper XmlFileHelper { get; set; }
        public string XmlFilePath { get; set; }
        public string ErrorMessage => _errorMessage;
        public List<LtgGroupModel> LightingGroupListDb { get; set; }
        public List<RoomSModel> RoomScheduleListDb { get; set; }
        public List<RoomLModel> RoomListDb { get; set; }
        public List<RoomLModel> RoomListXml { get; set; }
        public bool HasError => !string.IsNullOrEmpty(_errorMessage);

        /// <summary>
        /// True only when the database connection reports an OK status and the XML helper has
        /// loaded its file.
        /// </summary>
        public bool IsReady => (IsDbReady && IsXmlLoaded);

        /// <summary>
        /// Fixture instances and schedule rows are filled by LoadFixturesFromDb and stay null until
        /// it runs.
        /// </summary>
        private List<LtgLModel> FixtureListDb { get; set; }
        private List<LtgSModel> FixtureScheduleListDb { get; set; }
        public bool IsDbReady => DbElec != null && DbElec.StatusIsOk();
        public bool IsXmlLoaded => XmlFileHelper != null && XmlFileHelper.IsLoaded;
        public string ProjectType { get; set; }
        public string BldgUseType { get; set; }
        public string ControlCode { get; set; }
        /// <summary>
        /// Exact, case-sensitive match against the projectType value that LoadBuildingInfoFromXml
        /// reads from the document.
        /// </summary>
        public bool IsAlteration => ProjectType == "ALTERATION";
        private DBConnection DbElec { get; set; }
        /// <summary>
        /// Counter behind GenerateRoomPosition, which hands out listPosition and key values for
        /// newly created elements.
        /// </summary>
        private int RoomPosition { get; set; }
        /// <summary>
        /// Overwritten at each stage, so after a failure it names the last stage that was started.
        /// </summary>
        private string StepDescription { get; set; }
        /// <summary>
        /// Maps each wholeBldgUse key to its areaDescription, as read by LoadBuildingInfoFromXml.
        /// </summary>
        public Dictionary<string, string> WholeBldgUses { get; set; }
        public string ExteriorLightingZoneTypeValue { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Checks run in order: database path, XML path, then extension, and the first failure sets
        /// the error and returns. In that case XmlFileHelper stays null, so IsXmlLoaded is false
        /// and HasError is true.
        /// </summary>
        public COMcheck(string dbFilePath, string xmlFilePath)
        {
            _isCxlFile = false;
            _errorMessage = string.Empty;
            try
            {
                // Set before the checks so that any failure report names the file being loaded.
                StepDescription = "loading file '" + xmlFilePath + "'";
                if (!System.IO.File.Exists(dbFilePath))
                {
                    SetError(string.Format("Database file not found '{0}'", dbFilePath));
                    return;
                }
                if (!System.IO.File.Exists(xmlFilePath))
                {
                    SetError(string.Format("XML file not found '{0}'", xmlFilePath));
                    return;
                }
                // Lower-casing lets ".CXL" and ".Xml" pass; any extension other than .cxl and .xml
                // is rejected.
                string fileExtension = System.IO.Path.GetExtension(xmlFilePath).ToLower();
                if (fileExtension != ".cxl" && fileExtension != ".xml")
                {
                    SetError(string.Format("Unknown file type '{0}'", fileExtension));
                    return;
                }
                _isCxlFile = fileExtension == ".cxl";
                DatabaseFilePath = dbFilePath;
                XmlFilePath = xmlFilePath;
                // The XML helper is created before the database is opened, so an exception from
                // either lands in the catch below as a single combined error.
                XmlFileHelper = new XmlHelper(XmlFilePath);
                // The return value is not kept; the load methods test IsDbReady and leave their
                // lists empty if the connection is not usable.
                OpenDatabase();
            }
            catch (System.Exception ex)
            {
                SetError(string.Format("Error loading file or database:\n{0}", ex.Message));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Expects the buffer to hold the database path and then the XML path, both as strings.
        /// Returns true only after a successful export, and every outcome is shown in a message
        /// box.
        /// </summary>
        public static bool UpdateWeb(ResultBuffer rbArgs)
        {
            COMcheck comCheck = null;
            try
            {
                var iterator = new ResultBufferIterator(rbArgs);
                string dbPath;
                string xmlPath;
                if (iterator.GetNext(out dbPath) && iterator.GetNext(out xmlPath))
                {
                    comCheck = new COMcheck(dbPath, xmlPath);
                    // Export runs only when the file loaded and the constructor recorded no error;
                    // the branches below pick the most specific message available.
                    if (comCheck.IsXmlLoaded && !comCheck.HasError)
                    {
                        if (comCheck.Export())
                        {
                            // The database is closed before the modal dialog opens, and the later
                            // Dispose in finally does nothing because _disposed is already set.
                            comCheck.Dispose();
                            MessageBox.Show("COMcheck export complete.", "DorleRa Electrical");
                            return true;
                        }
                        else if (comCheck.HasError)
                        {
                            MessageBox.Show(comCheck.ErrorMessage, "DorleRa Electrical");
                        }
                        else if (!string.IsNullOrEmpty(comCheck.StepDescription))
                        {
                            MessageBox.Show("COMcheck export failed while "
                                            + comCheck.StepDescription + ".", "DorleRa Electrical");
                        }
                        else
                        {
                            MessageBox.Show("COMcheck export failed.", "DorleRa Electrical");
                        }
                    }
                    else if (comCheck.HasError)
                    {
                        MessageBox.Show(comCheck.ErrorMessage, "DorleRa Electrical");
                    }
                    else if (!comCheck.IsXmlLoaded)
                    {
                        MessageBox.Show("COMcheck export failed. "
                                        + "Unable to read COMcheck file.", "DorleRa Electrical");
                    }
                    else
                    {
                        MessageBox.Show(comCheck.ErrorMessage, "DorleRa Electrical");
                    }
                }
                else
                {
                    MessageBox.Show("Unable to read paths.", "DorleRa Electrical");
                }
            }
            catch (System.Exception)
            {
                // Any exception becomes a generic message, extended with the stored error or,
                // failing that, the step that was running.
                string errorMessage = string.Format("An error occurred. "
                                                  + "Unable to export to COMcheck.");
                if (comCheck != null && comCheck.HasError)
                {
                    errorMessage += "\n\n" + comCheck.ErrorMessage;
                }
                else if (comCheck != null && !string.IsNullOrEmpty(comCheck.StepDescription))
                {
                    errorMessage += "\n\n" + comCheck.StepDescription;
                }
                MessageBox.Show(errorMessage, "DorleRa Electrical");
            }
            finally
            {
                // Closes the database on every outcome; a successful export has closed it already.
                comCheck?.Dispose();
            }
            return false;
        }
        private const string XmlNs = "http://energycode.pnl.gov/ns/ComCheckBuildingSchema";
        private const string XmlNsXs = "http://www.w3.org/2001/XMLSchema-instance";
        private const string NoRoomSpecifiedStr = "No Room Specified";
        private string _errorMessage;
        private bool _disposed;
        private bool _isCxlFile;
        /// <summary>
        /// Finalizer that closes the database when Dispose was never called.
        /// </summary>
        ~COMcheck()
        {
            // Finalizer calls Dispose(false) for proper cleanup
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The _disposed flag turns a second call into a no-op, so the explicit Dispose and the one
        /// in finally can both run.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                CloseDatabase();
                _disposed = true;
            }
        }
        private void SetError(string error)
        {
            _errorMessage = error;
        }
        /// <summary>
        /// Reuses an open connection whose status is OK. Otherwise it opens the file, and treats an
        /// empty result or "*REPAIR*" as failure, which also shows a message box.
        /// </summary>
        private bool OpenDatabase()
        {
            StepDescription = " opening database '" + DatabaseFilePath + "'";
            if (DbElec == null)
            {
                DbElec = new DBConnection();
            }
            if (DbElec.IsOpen() && DbElec.StatusIsOk())
            {
                return true;
            }
            if (!System.IO.File.Exists(DatabaseFilePath))
            {
                return false;
            }
            string openResult = DbElec.Open(DatabaseFilePath, false, false);
            if (string.IsNullOrEmpty(openResult) || openResult == "*REPAIR*")
            {
                MessageBox.Show("Database could not be read.", "DorleRa Electrical");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Closes an open connection and drops the reference, so IsDbReady becomes false
        /// afterwards.
        /// </summary>
        private void CloseDatabase()
        {
            if (DbElec == null)
            {
                return;
            }
            if (DbElec.IsOpen())
            {
                DbElec.Close();
            }
            DbElec = null;
        }
        #endregion
    }
}
