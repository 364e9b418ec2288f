/*
 * Defines the settings model that the plugin reads from and writes to its JSON file. The model
 * holds a base URL plus one entry per API. Each entry names its tables and the reply properties
 * that hold list and single records, sets its paging and filtering flags, and lists the nested
 * arrays to split into child tables. GetAPIMetaData finds an entry by name, and
 * GeneratePluginJsonFile writes a default set of entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using FortnoxPlugin;

/// <summary>
/// The plugin's settings, kept in FortnoxPlugin.json beside the plugin: the API's address and one
/// entry per API it can read.
/// </summary>
public class PluginMetaData
{
    public String APIURL { get; set; }
    public List<APIMetaData> APIMetaData = new List<APIMetaData>();

    /// <summary>
    /// Returns null when no API has the given name.
    /// </summary>
    public APIMetaData GetAPIMetaData(String APIName)
    {
        // Matching is exact and case-sensitive; with duplicate names, the first entry in the list
        // wins.
        return APIMetaData.Find(a => a.APIName == APIName);
    }

    /// <summary>
    /// Writes the default settings to FortnoxPlugin.json beside the plugin, replacing the file.
    /// </summary>
    public String GeneratePluginJsonFile()
    {
        APIURL = "https://api.fortnox.se/3/";
        // Clearing first keeps repeated calls from appending duplicate entries.
        APIMetaData.Clear();
        APIMetaData.Add(new APIMetaData { APIName = "financialyears", MainTableName = "FinancialYears", NameTypeSingular = "FinancialYear", NameTypePlural = "FinancialYears", UsePaging = true, DoNotLoopRecords = true });
        APIMetaData.Add(new APIMetaData { APIName = "vouchers", MainTableName = "Vouchers", NameTypeSingular = "Voucher", NameTypePlural = "Vouchers", UseLastModified = true, UsePaging = true });
        // Index 1 is the second entry added, vouchers; reordering the Adds would attach this sub
        // table to another API.
        APIMetaData[1].SubTables.Add(new SubTable { ArrayColumn = "VoucherRows", SubTableName = "VoucherRows", InheritedColumns = { "VoucherSeries", "VoucherNumber", "Year" } });
        APIMetaData.Add(new APIMetaData { APIName = "customers", MainTableName = "Customers", NameTypeSingular = "Customer", NameTypePlural = "Customers", UseLastModified = true, UsePaging = true });
        APIMetaData.Add(new APIMetaData { APIName = "invoices", MainTableName = "Invoices", NameTypeSingular = "Invoice", NameTypePlural = "Invoices", UseLastModified = true, UsePaging = true });
        // Index 3 is the fourth entry added, invoices, so this line also depends on the order of
        // the Adds.
        APIMetaData[3].SubTables.Add(new SubTable { ArrayColumn = "InvoiceRows", SubTableName = "InvoiceRows", InheritedColumns = { "DocumentNumber" } });

        string jsonFilePath = PluginHelpers.AssemblyDirectory + "\\FortnoxPlugin.json";
        File.WriteAllText(jsonFilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        return "Plugin json file generated: " + jsonFilePath;
    }
}


/// <summary>
/// NameTypePlural names the array in list replies, and NameTypeSingular names the object in detail
/// replies.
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
/// InheritedColumns are copied from each parent row into its child rows.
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
