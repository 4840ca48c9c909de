// CY platformunun yerine geçen parça (stand-in): tarih, para ve sayı biçimleri, değer çevirileri, saat.
using System.Globalization;

namespace CY.Veri;

/// <summary>Türkçe gösterim biçimleri. Tarihler "yyyy-MM-dd" metinleridir; değerler metin, DateTime, sayı ya da null gelebilir.
/// (Bu sınıf `using static` ile içe alınır: SessionRules'un adlarını — Metin, Ayar, Gun, Yuvarla... — taşımamalı.)</summary>
public static class TurkishFormat
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static readonly string[] Aylar = { "Ocak", "Şubat", "Mart", "Nisan", "Mayıs", "Haziran", "Temmuz", "Ağustos", "Eylül", "Ekim", "Kasım", "Aralık" };
    static readonly string[] Gunler = { "Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi", "Pazar" };

    /// <summary>tr-TR; sistemde bulunmazsa (ICU yok) sayı ayraçları Türkçe olan değişmez kültür.</summary>
    public static CultureInfo Kultur { get; } = KulturKur();

    static CultureInfo KulturKur()
    {
        CultureInfo k;
        try { k = (CultureInfo)CultureInfo.GetCultureInfo("tr-TR").Clone(); }
        catch (CultureNotFoundException) { k = (CultureInfo)CultureInfo.InvariantCulture.Clone(); }
        var n = k.NumberFormat;
        n.NumberDecimalSeparator = n.CurrencyDecimalSeparator = n.PercentDecimalSeparator = ",";
        n.NumberGroupSeparator = n.CurrencyGroupSeparator = n.PercentGroupSeparator = ".";
        return CultureInfo.ReadOnly(k);
    }

    static string Gun(DateTime t) => t.ToString("yyyy-MM-dd", Inv);

    public static string Bugun() => Gun(Saat.Bugun);
    public static string AyBasi() => Gun(Saat.Bugun.AddDays(1 - Saat.Bugun.Day));
    public static string AySonu() => Gun(Saat.Bugun.AddDays(1 - Saat.Bugun.Day).AddMonths(1).AddDays(-1));

    /// <summary>Tarihe gün (ya da "month" / "year" birimiyle ay / yıl) ekler.</summary>
    public static string TarihEkle(string tarih, int gun, string birim = "day")
    {
        var t = (Cevir.Tarih(tarih) ?? throw new ArgumentException("Geçersiz tarih: " + tarih, nameof(tarih))).Date;
        return Gun(birim switch
        {
            "day" => t.AddDays(gun),
            "month" => t.AddMonths(gun),
            "year" => t.AddYears(gun),
            _ => throw new ArgumentException("Bilinmeyen birim: " + birim, nameof(birim)),
        });
    }

    public static DateTime? TarihCoz(string? tarih) => Cevir.Tarih(tarih);

    static string Bicimle(object? deger, Func<DateTime, string> bicim) =>
        Cevir.TarihNesne(deger) is { } t ? bicim(t) : Convert.ToString(deger, Inv) ?? "";

    /// <summary>"dd.MM.yyyy"; boş değer "" olur, çözülemeyen metin olduğu gibi döner.</summary>
    public static string TarihBicim(object? deger) => Bicimle(deger, t => t.ToString("dd.MM.yyyy", Inv));
    public static string TarihSaatBicim(object? deger) => Bicimle(deger, t => t.ToString("dd.MM.yyyy HH:mm", Inv));
    /// <summary>"12 Mart 2026 Perşembe" (gün adı istenmezse "12 Mart 2026").</summary>
    public static string TarihUzun(object? deger, bool gunAdi = true) =>
        Bicimle(deger, t => t.Day.ToString(Inv) + " " + AyAdi(t.Month) + " " + t.Year.ToString(Inv) + (gunAdi ? " " + GunAdi(IsoGun(t)) : ""));

    public static string AyAdi(int ay) => Aylar[ay - 1];
    /// <summary>Pazartesi = 1 … Pazar = 7.</summary>
    public static int IsoGun(DateTime tarih) => ((int)tarih.DayOfWeek + 6) % 7 + 1;
    public static string GunAdi(int isoGun) => Gunler[isoGun - 1];

    static decimal Yuvar(object? deger, int basamak)
    {
        var r = Math.Round(Cevir.Ondalik(deger), basamak, MidpointRounding.AwayFromZero);
        return r == 0m ? 0m : r; // -0,00 gösterilmesin
    }

    /// <summary>"1.234,50 ₺".</summary>
    public static string ParaBicim(object? deger, string simge = "₺") =>
        Yuvar(deger, 2).ToString("N2", Kultur) + (simge.Length > 0 ? " " + simge : "");

    /// <summary>Sondaki sıfırları atılmış sayı: 12 → "12", 1.5 → "1,5", 1234.25 → "1.234,25".</summary>
    public static string SayiKisa(object? deger, int basamak = 2) =>
        Yuvar(deger, basamak).ToString(basamak > 0 ? "#,0." + new string('#', basamak) : "#,0", Kultur);
}

/// <summary>Veritabanından ya da girişten gelen değerlerin çevirileri (SQLite: long, double, metin, null).
/// (`using static` ile içe alınır: `Metin` adında üye taşımamalı.)</summary>
public static class Cevir
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] TarihBicimleri =
        { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm", "dd.MM.yyyy", "d.M.yyyy", "dd.MM.yyyy HH:mm" };

    /// <summary>null, DBNull ya da boşluktan ibaret metin (sıfır boş sayılmaz).</summary>
    public static bool NullVeyaBos(object? deger) => deger is null or DBNull || deger is string s && string.IsNullOrWhiteSpace(s);

    /// <summary>Metni sayıya çözer: "12.5" ya da Türkçe "1.234,5".</summary>
    static decimal? Coz(string? metin)
    {
        if (string.IsNullOrWhiteSpace(metin)) return null;
        var s = metin.Trim();
        if (s.Contains(',')) s = s.Replace(".", "").Replace(',', '.');
        return decimal.TryParse(s, NumberStyles.Float, Inv, out var m) ? m : null;
    }

    public static bool SayisalMi(string? metin) => Coz(metin) is not null;

    public static decimal Ondalik(object? deger) => deger switch
    {
        null or DBNull => 0m,
        decimal m => m,
        double d => double.IsFinite(d) ? (decimal)d : 0m,
        float f => float.IsFinite(f) ? (decimal)f : 0m,
        bool b => b ? 1m : 0m,
        string s => Coz(s) ?? 0m,
        IConvertible c => Convert.ToDecimal(c, Inv),
        _ => 0m,
    };

    public static long Tam(object? deger) => deger is long l ? l : (long)Ondalik(deger);

    public static DateTime? Tarih(string? metin) =>
        DateTime.TryParseExact(metin?.Trim(), TarihBicimleri, Inv, DateTimeStyles.None, out var t) ? t : null;

    /// <summary>Kayıt değerini tarihe çevirir (metin, DateTime, DateOnly); olmazsa null.</summary>
    internal static DateTime? TarihNesne(object? deger) => deger switch
    {
        DateTime t => t,
        DateTimeOffset o => o.DateTime,
        DateOnly g => g.ToDateTime(TimeOnly.MinValue),
        string s => Tarih(s),
        _ => null,
    };
}

/// <summary>Uygulamanın saati.</summary>
public static class Saat
{
    public static DateTime Bugun => DateTime.Today;
    public static DateTime Simdi => DateTime.Now;
}
