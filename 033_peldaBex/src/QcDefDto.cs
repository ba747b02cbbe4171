/*
 * Defines the QC definition record, which links a QC material, a result and an instrument and
 * holds mean and 2sd fields as strings, together with two equality rules. The Init extension,
 * called by QcDefModel.ReadPersistent, builds these records from qcdef rows and attaches the
 * matching result's code and name for display.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using MySqlClient;
using xEngine.Framework;
using xWidgets;
using System.Collections;
using static QSEnv;

namespace peldaBex
{
    #region Selector
    /// <summary>
    /// Treats two definitions as equal when they share qcd_rsid alone, so Distinct with this
    /// comparer keeps one definition per result; two null ids also match, and a null id hashes to
    /// 0.
    /// </summary>
    public class QcDefSelector : IEqualityComparer<QcDefDto>
    {
        public QcDefSelector()
        {
        }

        #region IEqualityComparer Interface Implementation
        public bool Equals(QcDefDto x, QcDefDto y)
        {
            if (x.qcd_rsid == y.qcd_rsid)
                return true;
            return false;
        }

        public int GetHashCode(QcDefDto obj)
        {
           return obj.qcd_rsid.GetHashCode();
        }
        #endregion
    }
    #endregion

    #region QcDef Data Transfer Object
    public class QcDefDto : IEquatable<QcDefDto> // QcDef Data Transfer Object
    {
        public int? qcd_id { get; set; }
        public int? qcd_qcmid { get; set; }
        public int? qcd_rsid { get; set; }
        public int? qcd_instid { get; set; }
        public string qcd_mean { get; set; } = string.Empty;
        public string qcd_2sd { get; set; } = string.Empty;
        public string qcd_amean { get; set; } = string.Empty;
        public string qcd_a2sd { get; set; } = string.Empty;
        public int? qcd_wid { get; set; }
        public int? qcd_dp { get; set; }
        public DateTime lastmodified { get; set; } = DateTime.MinValue;
        public eStatus Status { get; set; }

        #region Enhanced properties        
        public ResultsDto Results_Dto { get; set; } = new ResultsDto();
        public string ResultCode { get; set; } = string.Empty;
        public string ResultName { get; set; } = string.Empty;
       

        #endregion

        #region IEquatable Interface Implementation.
        // IEquatable
        public bool Equals(QcDefDto other_)
        {
            if (ReferenceEquals(this, other_))
                return true;

            if (other_ == null)
                return false;

            // Equality ignores qcd_id; the material, result id and instrument count.
            if (qcd_qcmid == other_.qcd_qcmid && qcd_rsid == other_.qcd_rsid && qcd_instid == other_.qcd_instid)
                return true;

            return false;
        }

        /// <summary>
        /// Because this takes a parameter, it is an overload and not an override of
        /// object.GetHashCode. List.Remove and Contains use the IEquatable Equals above, so
        /// removing a definition drops the first one with the same material, result and instrument.
        /// </summary>
        public int GetHashCode(QcDefDto obj)
        {
            return obj.qcd_rsid.GetHashCode();
        }
        #endregion

        #region Canned Queries
        /// <summary>
        /// Negative ids mark placeholder entries for pick lists; ResultCode is the text shown,
        /// since QcDefModel's combo displays that column.
        /// </summary>
        public static QcDefDto Select = new QcDefDto() { qcd_id = -2, ResultCode = "Select" };
        public static QcDefDto New = new QcDefDto() { qcd_id = -1, ResultCode = "New" };
        public static QcDefDto Default = new QcDefDto() { qcd_id = -3, ResultCode = "Default" };
        public static QcDefDto None = new QcDefDto() { qcd_id = -4, ResultCode = "" };
        public static QcDefDto All = new QcDefDto() { qcd_id = -5, ResultCode = "All" };
        #endregion
    }
    #endregion

    public static class QcDefModelExtensions
    {
        /// <summary>
        /// Appends one DTO per row and replaces none. A result id that TestModel.FromRid cannot
        /// find gets a placeholder result with code NF, so the code and name columns still have
        /// values to show.
        /// </summary>
        public static void Init(this QcDefModel model_, DataTable dt_)
        {
            foreach (DataRow dr in dt_.Rows)
            {
                var rDto = TestModel.FromRid(dr.ToInt("qcd_rsid"), false);
                if (rDto == null)
                    rDto = new ResultsDto { rs_code = "NF", rs_name = "Not Found" };

                var dto = new QcDefDto()
                {
                    qcd_id = dr.ToInt("qcd_id"),
                    qcd_qcmid = dr.ToInt("qcd_qcmid"),
                    qcd_rsid = dr.ToInt("qcd_rsid"),
                    qcd_instid = dr.ToInt("qcd_instid"),
                    qcd_mean = dr.ToDbString("qcd_mean"),
                    qcd_2sd = dr.ToDbString("qcd_2sd"),
                    qcd_amean = dr.ToDbString("qcd_amean"),
                    qcd_a2sd = dr.ToDbString("qcd_a2sd"),
                    qcd_wid = dr.ToInt("qcd_wid"),
                    qcd_dp = dr.ToInt("qcd_dp"),
                    lastmodified = dr.DbToDateTime("lastModified"),
                   Results_Dto = rDto,
                   ResultCode = rDto.rs_code,
                   ResultName = rDto.rs_name,
                   Status = eStatus.Existing
                };
                model_.lDto.Add(dto);
            }
        }
    }
}
