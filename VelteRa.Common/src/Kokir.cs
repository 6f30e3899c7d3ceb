/*
 * Holds the lookup lists that fill vehicle data drop-downs, the key/value items inside them, and
 * an exception type for failed API calls. KokirDictionary keeps four BindingList collections of
 * KokirDictItem. Each list is assigned through a setter that swaps null for an empty list and then
 * calls SetAndNotify. ApiException carries an HTTP status and an optional raw response body, and
 * formats itself using the numeric status.
 */
using System;
using System.ComponentModel;
using System.Net;
using MongoDB.Bson.Serialization.Attributes;
using EldaTo.Toolbox;

namespace VelteRa.Common;

#region KoKir szótár

/// <summary>
/// KoKir szótár a járműadatok legördülő listáihoz
/// </summary>
public class KokirDictionary : DataModel
{
    private BindingList<KokirDictItem> _Manufacturers;
    private BindingList<KokirDictItem> _EmissionClasses;
    private BindingList<KokirDictItem> _Fuels;
    private BindingList<KokirDictItem> _Categories;

    public KokirDictionary()
        : base()
    {
        // The lists are assigned through the properties rather than the fields, so construction
        // takes the same setter path as any later assignment.
        Manufacturers = new BindingList<KokirDictItem>();
        EmissionClasses = new BindingList<KokirDictItem>();
        Fuels = new BindingList<KokirDictItem>();
        Categories = new BindingList<KokirDictItem>();
    }

    /// <summary>
    /// Gyártók
    /// </summary>
    public BindingList<KokirDictItem> Manufacturers
    {
        get
        {
            return _Manufacturers;
        }
        set
        {
            // A null assignment becomes a new empty list before SetAndNotify runs, so the field
            // gets a list object even when null is passed.
            _Manufacturers = value == null ? new BindingList<KokirDictItem>() : value;

            Manufacturers.ListChanged += (o, a) =>
            { };

            SetAndNotify(ref value, ref _Manufacturers);
        }
    }

    /// <summary>
    /// Kibocsátási osztályok
    /// </summary>
    public BindingList<KokirDictItem> EmissionClasses
    {
        get
        {
            return _EmissionClasses;
        }
        set
        {
            _EmissionClasses = value == null ? new BindingList<KokirDictItem>() : value;

            EmissionClasses.ListChanged += (o, a) =>
            { };

            SetAndNotify(ref value, ref _EmissionClasses);
        }
    }

    /// <summary>
    /// Üzemanyagok
    /// </summary>
    public BindingList<KokirDictItem> Fuels
    {
        get
        {
            return _Fuels;
        }
        set
        {
            _Fuels = value == null ? new BindingList<KokirDictItem>() : value;

            Fuels.ListChanged += (o, a) =>
            { };

            SetAndNotify(ref value, ref _Fuels);
        }
    }

    /// <summary>
    /// Járműkategóriák
    /// </summary>
    public BindingList<KokirDictItem> Categories
    {
        get
        {
            return _Categories;
        }
        set
        {
            _Categories = value == null ? new BindingList<KokirDictItem>() : value;

            Categories.ListChanged += (o, a) =>
            { };

            SetAndNotify(ref value, ref _Categories);
        }
    }
}

/// <summary>
/// KOKIR Szótár Key-Value View-modellje. (ComboBox-nak)
/// </summary>
public class KokirDictItem : DataModel
{
    /// <summary>
    /// Értékek
    /// </summary>
    public string K { get; set; }
    public string V { get; set; }

    /// <summary>
    /// With this attribute, a null V2 is left out of the stored BSON document instead of being
    /// written as a null element.
    /// </summary>
    [BsonIgnoreIfNull]
    public string V2 { get; set; }

    /// <summary>
    /// Konstruktorok
    /// </summary>
    public KokirDictItem()
        : base()
    {
    }

    public KokirDictItem(string key, string value)
        : this()
    {
        K = key;
        V = value;
        // The two-value constructor sets V2 to null explicitly, so items built this way are stored
        // without a V2 element.
        V2 = null;
    }

    public KokirDictItem(string key, string value1, string value2)
        : this()
    {
        K = key;
        V = value1;
        V2 = value2;
    }
}

public class ApiException : Exception
{
    public HttpStatusCode StatusCode { get; }
    public string RawResponse { get; }

    public ApiException(HttpStatusCode statusCode, string message) : base(message)
    {
        StatusCode = statusCode;
    }

    public ApiException(HttpStatusCode statusCode, string message, string rawResponse)
        : base(message)
    {
        StatusCode = statusCode;
        RawResponse = rawResponse;
    }
    /// <summary>
    /// This constructor leaves StatusCode at its default of 0 and RawResponse null, so ToString
    /// prints "[API 0] " followed by the message.
    /// </summary>
    public ApiException(string message) : base(message) {}

    /// <summary>
    /// The status is cast to int, so a NotFound status with the message "x" formats as "[API 404]
    /// x".
    /// </summary>
    public override string ToString() => $"[API {(int)StatusCode}] {Message}";
}

#endregion
