using System;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Header for one result-table column. PropertyField names the row-item property the column
    /// shows; Index sets its position once sorted.
    /// </summary>
    public class ColumnHeaderDataItem : IEquatable<ColumnHeaderDataItem>, IColumnHeaderDataItem
    {
        public ColumnHeaderDataItem(int index, string name, string propertyField)
        {
            Index = index;
            Name = name;
            PropertyField = propertyField;
        }
        public ColumnHeaderDataItem(int index, string name, string propertyField,bool isFreeze)
        {
            Index = index;
            Name = name;
            PropertyField = propertyField;
            IsFreeze = isFreeze;
        }

        public int Index { get; set; }
        public string Name { get; set; }
        public string PropertyField { get; set; }
        public bool IsFreeze { get; set; }
        public bool ShowByDefault { get; set; }
        public bool IsVisible { get; set; }
        public double ColumnWidth { get; set; }
        public ColumnFieldType TypeOfField { get; set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Sort callback by Index, ascending. Columns with no Display order keep int.MaxValue and
        /// go last; a large negative Index against one of those could overflow the subtraction.
        /// </summary>
        public static int Comparision(ColumnHeaderDataItem c1, ColumnHeaderDataItem c2)
        {
            return c1.Index - c2.Index;
        }

        /// <summary>
        /// Compares PropertyField, IsVisible, Index, Name and ColumnWidth only; IsFreeze,
        /// ShowByDefault and TypeOfField play no part. PropertyField and Name must be non-null on
        /// this instance.
        /// </summary>
        public bool Equals(ColumnHeaderDataItem other)
        {
            //Check whether the compared object is null.
            if (ReferenceEquals(other, null)) return false;

            //Check whether the compared object references the same data.
            if (ReferenceEquals(this, other)) return true;

            //Check whether the properties are equal.
            return PropertyField.Equals(other.PropertyField) && IsVisible.Equals(other.IsVisible) && Index.Equals(other.Index) && Name.Equals(other.Name)
                && ColumnWidth.Equals(other.ColumnWidth);
        }

        public override int GetHashCode()
        {
            //Get hash code for the PropertyField field if it is not null.
            int hashPropertyField = PropertyField == null ? 0 : PropertyField.GetHashCode();

            //Get hash code for the IsVisible field.
            int hashIsVisible = IsVisible.GetHashCode();

            //Get hash code for the Index field.
            int hashIndex = Index.GetHashCode();

            //Get hash code for the Name field if it is not null.
            int hashName = Name == null ? 0 : Name.GetHashCode();

            // XOR of the same five fields used by Equals, so equal items hash alike.
            int hashColumnWidth = ColumnWidth.GetHashCode();

            //Calculate the hash code for the object.
            return hashPropertyField ^ hashIsVisible ^ hashIndex ^ hashName ^ hashColumnWidth;
        }
    }
}
