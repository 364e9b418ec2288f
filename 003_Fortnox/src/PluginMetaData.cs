using System;
using System.Collections.Generic;

/// <summary>
/// One API entry from FortnoxPlugin.json. NameTypePlural and NameTypeSingular are the JSON keys for
/// the list array and the detail object.
/// </summary>
public class APIMetaData
{
    public String APIName { get; set; }
    public String MainTableName { get; set; }
    public String NameTypeSingular { get; set; }
    public String NameTypePlural { get; set; }
    public Boolean UseLastModified { get; set; }
    public Boolean UsePaging { get; set; }
    public Boolean DoNotLoopRecords { get; set; }
    public List<SubTable> SubTables = new List<SubTable>();
    public List<FieldMetaData> FieldMetaData = new List<FieldMetaData>();
    public List<FieldMetaData> SubTableFieldMetaData = new List<FieldMetaData>();
}
/// <summary>
/// ArrayColumn is the parent column that holds the JSON array. InheritedColumns are copied from the
/// parent into each child row.
/// </summary>
public class SubTable
{
    public String ArrayColumn { get; set; }
    public String SubTableName { get; set; }
    public List<String> InheritedColumns = new List<String>();
}

public class FieldMetaData
{
    public String FieldName { get; set; }
    public String DataType { get; set; }
    public int Length { get; set; }
    public int Precision { get; set; }
    public int Scale { get; set; }
}
