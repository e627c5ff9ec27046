using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace DorleRa.Utilities.Lisp
{
    /// <summary>
    /// Class for sequentially retrieving values from a Result Buffer.
    /// </summary>
    public class ResultBufferIterator
    {
        /// <summary>
        /// One enumerator is shared by every GetNext call, so values are consumed strictly in
        /// argument order and a read is never rewound.
        /// </summary>
        private ResultBufferEnumerator _enumerator;

        /// <summary>
        /// TypeToAdsCode map to avoid redundancy in type checking.
        /// </summary>
        private static readonly Dictionary<Type, List<AdsCode>> TypeToAdsCodeMap = new Dictionary<Type, List<AdsCode>>
        {
            { typeof(string), new List<AdsCode> { AdsCode.RTSTR } },
            { typeof(double), new List<AdsCode> { AdsCode.RTREAL } },        // type coercion is allowed, but we stay with 'standard' representation
            { typeof(int), new List<AdsCode> { AdsCode.RTSHORT, AdsCode.RTLONG } },
            { typeof(Point3d), new List<AdsCode> { AdsCode.RT3DPOINT } }
        };


        /// <summary>
        /// Constructor for ResultBufferIterator.
        /// </summary>
        /// <param name="rbArgs">The Lisp Arguments.</param>
        public ResultBufferIterator(ResultBuffer rbArgs)
        {
            // A null ResultBuffer throws here; a call with no arguments has to be handled by the
            // caller before constructing the iterator.
            _enumerator = rbArgs.GetEnumerator();   
        }

        /// <summary>
        /// Method to return the next value from the result buffer.
        /// </summary>
        /// <typeparam name="T">The type of the Type Value</typeparam>
        /// <param name="value">The value if the type matches what is wanted.</param>
        /// <returns>true or false if type matches expectation.</returns>
        public bool GetNext<T>(out T value)
        {
            // The out value is always assigned, so callers get default(T) (0, 0.0 or null)
            // whenever the method returns false.
            value = default(T);

            try
            {
                if(_enumerator == null)
                {
                    return false;
                }
                
               
                // Check if the type is supported and if the next value in the enumerator matches the requested type
                if (TypeToAdsCodeMap.TryGetValue(typeof(T), out var validAdsCodes) &&  _enumerator.MoveNext())
                {                  
                    var typedValue = _enumerator.Current;
                    // For int, both short and long codes pass, so a Lisp short such as 5 and a
                    // long such as 100000 both read as int.
                    if( validAdsCodes.Any(code => typedValue.TypeCode == (int)code))
                    {
                        // ChangeType widens a short to int; any conversion failure lands in the
                        // catch below and reports false instead of throwing.
                        value = (T)Convert.ChangeType(typedValue.Value, typeof(T));
                        return true;
                    }               
                }
            }
            catch (Exception)
            {
                // Exceptions, including a Point3d conversion that ChangeType cannot perform, are
                // swallowed so script callers only ever see a false result.
                return false;
            }

            return false;
        }


        /// <summary>
        /// Method to return the next value of type string from the result buffer.
        /// </summary>
        /// <param name="value">The string value</param>
        /// <returns>true or false if type matches expectation.</returns>
        public bool GetString(out string value)
        {

            return GetNext(out value);
        }


        /// <summary>
        /// Method to return the next value of type int from the result buffer.
        /// </summary>
        /// <param name="value">The int value</param>
        /// <returns>true or false if type matches expectation.</returns>
        public bool GetInt(out int value)
        {
            return GetNext(out value);
        }


        /// <summary>
        /// Method to return the next value of type double from the result buffer.
        /// </summary>
        /// <param name="value">The double value</param>
        /// <returns>true or false if type matches expectation.</returns>
        public bool GetDouble(out double value) 
        {
            return GetNext(out value);
        }


    }
}
