// Stand-in for the LogicNP.CryptoLicensing library: a code can be stored and read back, but no licence code is ever valid.
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace LogicNP.CryptoLicensing
{
    public enum LicenseStatus
    {
        NotFound,
        Valid,
        NotActivated,
        ExpirationExpired
    }

    public enum LicenseStorageMode
    {
        IsolatedStorage
    }

    public class CryptoLicense
    {
        private const string FileName = "CryptoLicense.txt";

        public string LicenseCode { get; set; }
        public string ValidationKey { get; set; }
        public LicenseStorageMode StorageMode { get; set; }

        /// <summary>
        /// Codes are signed with the maker's private key, which isn't here, so none verifies.
        /// </summary>
        public LicenseStatus Status { get; private set; } = LicenseStatus.NotFound;

        public DateTime DateExpires => DateTime.MinValue;
        public bool HasDateExpires => false;
        public bool HasMaxUsageDays => false;
        public bool HasMaxUniqueUsageDays => false;
        public short RemainingUsageDays => 0;
        public short RemainingUniqueUsageDays => 0;

        /// <summary>
        /// Reads the stored code into LicenseCode (null when none is stored); true only for a
        /// valid licence, so never.
        /// </summary>
        public bool Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                LicenseCode = null;
                if (store.FileExists(FileName))
                {
                    using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read)))
                    {
                        LicenseCode = reader.ReadToEnd();
                    }
                }
            }
            Status = LicenseStatus.NotFound;
            return false;
        }

        /// <summary>
        /// Stores LicenseCode (a null code removes the stored one); its Status stays not valid.
        /// </summary>
        public bool Save()
        {
            if (LicenseCode == null)
            {
                Remove();
                return true;
            }
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            using (var writer = new StreamWriter(store.OpenFile(FileName, FileMode.Create, FileAccess.Write)))
            {
                writer.Write(LicenseCode);
            }
            Status = LicenseStatus.NotFound;
            return true;
        }

        public void Remove()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (store.FileExists(FileName))
                {
                    store.DeleteFile(FileName);
                }
            }
            Status = LicenseStatus.NotFound;
        }

        /// <summary>
        /// Clears trial usage counts; no code here ever starts a trial, so there are none.
        /// </summary>
        public void ResetEvaluationInfo()
        {
        }

        public void Deactivate()
        {
            Status = LicenseStatus.NotActivated;
        }

        public bool IsFeaturePresentEx(int iFeature)
        {
            return false;
        }

        public string GetUserDataFieldValue(string sField, string sSeparator)
        {
            return null;
        }
    }
}
