using System;

namespace SolriDor.Generics
{
    public partial class IdValueData<IdValueType> : IdData<IdValueData<IdValueType>.IdType> where IdValueType : struct, IEquatable<IdValueType>
    {
        // always "Value.Type.UNKNOWN", "typeof(Value.Type).Name" in case that unknown thing will happen in Type is enum
        // be care that event-handler could be triggerred since "UNKNOWN" will be marked as changed
        public static IdValueType UNKNOWN { get { return IdType.UNKNOWN_ID.Value; } }

        #region realtime ID event
        /// <summary>
        /// Hides the base ID with the plain value; a value equal to UNKNOWN is stored as the shared
        /// UNKNOWN_ID.
        /// </summary>
        public new IdValueType ID
        {
            get
            {
                return base.ID.Value;
            }
            set
            {
                // UNKNOWN is default(IdValueType), so setting zero or the first enum member stores
                // UNKNOWN_ID.
                base.ID = (((IdType)UNKNOWN).Equals(value)) ? IdType.UNKNOWN_ID : new IdType{ Value = value };
            }
        }
        #endregion

        #region translten cast
        public static explicit operator IdValueType(IdValueData<IdValueType> d)
        {
            return d.ID;
        }
        /// <summary>
        /// Each cast builds a new instance, so handlers attached to another instance do not carry
        /// over.
        /// </summary>
        public static explicit operator IdValueData<IdValueType>(IdValueType d)
        {
            return new IdValueData<IdValueType>(d);
        }
        #endregion

        #region inital
        /// <summary> initial 'UNKNOWN' IDEntry </summary>
        public IdValueData() : base(IdType.UNKNOWN_ID) { }
        /// <summary> initial IDEntry holding the value </summary>
        public IdValueData(IdValueType value) : base(new IdType{ Value = value }) { }
        #endregion


        /// <summary> the internal type of "ID" </summary>
        public struct IdType : IEquatable<IdType>, IEquatable<IdValueType>
        {
            public IdValueType Value;

            /// <summary>
            /// Built from default(IdValueType), which is why the default value is read as unknown.
            /// </summary>
            public readonly static IdType UNKNOWN_ID = new IdType{ Value = default(IdValueType) };
            #region "Equals" default overwrite
            public Boolean Equals(IdValueType value) {
                return object.Equals(value, Value);
            }
            public Boolean Equals(IdType data) {
                // IdType is a struct, so the boxed reference check is never null and only the
                // values are compared.
                return !object.ReferenceEquals(data, null) && Equals(data.Value);
            }
            #endregion

	        #region translten cast
            public static implicit operator IdValueType(IdType d) {
                return d.Value;
            }
            public static implicit operator IdType(IdValueType d) {
                return new IdType{ Value = d };
            }
	        #endregion


            public override string ToString() {
                return Convert.ToString(Value);
            }
	    }
    }
}
