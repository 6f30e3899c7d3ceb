/*
 * Abstract base for organization records stored through the MongoDB BSON serializer. Each property
 * setter passes the new value and its backing field by reference to SetAndNotify, which this class
 * does not define, so what gets stored and raised is decided there. IsCodeReadOnly is the only
 * property kept out of BSON.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using EldaTo.Toolbox;

namespace VelteRa.Common
{

    public abstract class Organization : DataModel
    {
        private string _Code;
        private string _Name;
        private Address _Billing;
        private Address _Postal;
        private Contact _Contact;
        private string _Comment;
        private string _Version;

        public Organization()
        {
            
        }
        

        public string Code
        {
            set
            {
                // The same call pattern is repeated for every property below, so any change to how
                // values are stored applies to all of them through SetAndNotify.
                SetAndNotify(ref value, ref _Code);
            }
            get
            {
                return _Code;
            }
        }

        public string Name
        {
            set
            {
                SetAndNotify(ref value, ref _Name);
            }
            get
            {
                return _Name;
            }
        }

        public Address Billing
        {
            set
            {
                SetAndNotify(ref value, ref _Billing);
            }
            get
            {
                return _Billing;
            }
        }

        public Address Postal
        {
            set
            {
                SetAndNotify(ref value, ref _Postal);
            }
            get
            {
                return _Postal;
            }
        }

        public Contact Contact
        {
            set
            {
                SetAndNotify(ref value, ref _Contact);
            }
            get
            {
                return _Contact;
            }
        }

        public string Comment
        {
            set
            {
                SetAndNotify(ref value, ref _Comment);
            }
            get
            {
                return _Comment;
            }
        }

        public string Version
        {
            set 
            {
                SetAndNotify(ref value, ref _Version);
            }
            get
            {
                return _Version;
            }
        }

        /// <summary>
        /// BsonIgnore keeps this flag out of serialized documents, so it is neither saved nor
        /// loaded and holds only runtime state.
        /// </summary>
        [BsonIgnore]
        public bool IsCodeReadOnly { get; set; }
    }
}
