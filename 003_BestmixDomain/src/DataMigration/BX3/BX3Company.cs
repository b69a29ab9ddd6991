/*
 * Holds a company row with audit fields, four address lines, contact and representative details, a
 * recognition number, a group code and descriptions. It also implements the supplier mapping
 * interface by exposing Code as SupplierCode. ReadData fills twenty columns by ordinal, in an
 * order that differs from the property declarations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.DataMigration.Helpers;

namespace Bestmix.Domain.DataMigration.BX3
{
    public class BX3Company : IDataMigrationItem, IDataMigrationMappingMaster, ISupplierMapping
    {
        public long Id { get; set; }

        [DomainKeyField(1)]
        public string Code { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public string PhoneNumber { get; set; }
        public string MobilePhoneNumber { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public string RepresentativePhoneNumber { get; set; }
        public string RepresentativeEmail { get; set; }
        public string RepresentativeName { get; set; }
        public string RecognitionNumber { get; set; }
        public List<BX3Description> Descriptions { get; set; } = new List<BX3Description>();
        public string GroupCode { get; set; }
        public string ModifiedByEmail { get; set; }
        public string DomainKey { get; set; }

        /// <summary>
        /// A read-only alias of Code, so it follows every reassignment of Code and needs no column
        /// of its own.
        /// </summary>
        public string SupplierCode => Code;

        /// <summary>
        /// Columns run Id, Code, CreatedBy, CreatedOn, then Address1 to Address4 at 4–7, phone,
        /// mobile, email and website at 8–11, and the representative's phone, email and name at
        /// 12–14. After those come GroupCode at 15, ModifiedBy at 16, ModifiedOn at 17,
        /// RecognitionNumber at 18 and ModifiedByEmail at 19. Inserting a column in the middle
        /// would shift every later ordinal.
        /// </summary>
        public void ReadData(IDataReader reader)
        {
            Id = Convert.ToInt64(reader[0]);
            Code = reader.GetCode(1);
            CreatedBy = reader.GetStringWithNullCheck(2);
            CreatedOn = reader.GetDateTime(3);
            Address1 = reader.GetStringWithNullCheck(4);
            Address2 = reader.GetStringWithNullCheck(5);
            Address3 = reader.GetStringWithNullCheck(6);
            Address4 = reader.GetStringWithNullCheck(7);
            PhoneNumber = reader.GetStringWithNullCheck(8);
            MobilePhoneNumber = reader.GetStringWithNullCheck(9);
            Email = reader.GetStringWithNullCheck(10);
            Website = reader.GetStringWithNullCheck(11);
            RepresentativePhoneNumber = reader.GetStringWithNullCheck(12);
            RepresentativeEmail = reader.GetStringWithNullCheck(13);
            RepresentativeName = reader.GetStringWithNullCheck(14);
            // GroupCode is read through the code helper, unlike the neighbouring contact fields,
            // which go through the string helper.
            GroupCode = reader.GetCode(15);
            ModifiedBy = reader.GetStringWithNullCheck(16);
            ModifiedOn = reader.GetDateTime(17);
            RecognitionNumber = reader.GetStringWithNullCheck(18);
            ModifiedByEmail = reader.GetStringWithNullCheck(19);
        }
    }
}
