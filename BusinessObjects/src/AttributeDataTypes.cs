/*
 * Names the kinds of data an attribute can hold. The text, double, date-time and integer list
 * kinds each sit four above their single-value kind.
 */
namespace ElneRel.SmartDispo.BusinessObjects {
    public enum AttributeDataTypes
    {
        adtText = 1,
        adtDouble = 2,
        adtDateTime = 3,
        adtInteger = 4,
        adtTextList = 5,
        adtDoubleList = 6,
        adtDateTimeList = 7,
        adtIntegerList = 8,
        adtEntity = 9,
        adtEntityList = 10,
        adtBooleanList = 11
	}
}
