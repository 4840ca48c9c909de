using System.Globalization;
using CY.Veri;

namespace SeansKapi;

/// <summary>
/// Stüdyonun iş kuralları: satış, üyelik, rezervasyon, bekleme listesi, geç iptal, yoklama, dondurma,
/// ölçüm ve hakediş. Sektör modülü kancalarını buraya yönlendirir; sayfalar ve demo da aynı kuralları çağırır.
/// Bu dosyada ortak yardımcılar ve listeler var; kurallar alanlarına göre SessionRules.*.cs dosyalarında.
/// </summary>
public static partial class SessionRules
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // ---------------- küçük yardımcılar ----------------
    /// <summary>Değerin metni; null ve boş değer "" olur.</summary>
    public static string Metin(object? deger) => deger switch
    {
        null or DBNull => "",
        string s => s,
        decimal m => m.ToString(Inv),
        double d => ((decimal)d).ToString(Inv),
        DateTime t => t.TimeOfDay == TimeSpan.Zero ? t.ToString("yyyy-MM-dd", Inv) : t.ToString("yyyy-MM-dd HH:mm:ss", Inv),
        IFormattable f => f.ToString(null, Inv),
        _ => deger.ToString() ?? "",
    };

    /// <summary>Tarih kısmı "yyyy-MM-dd"; boşsa "".</summary>
    public static string Gun(object? deger) => deger switch
    {
        DateTime t => t.ToString("yyyy-MM-dd", Inv),
        _ when Metin(deger).Trim() is { Length: >= 10 } s && DateTime.TryParseExact(s[..10], "yyyy-MM-dd", Inv, DateTimeStyles.None, out var t) => t.ToString("yyyy-MM-dd", Inv),
        _ => Metin(deger).Trim(),
    };

    /// <summary>Saat "HH:mm"; "7:00", "07:00:00", TimeSpan ya da tarih-saat kabul eder.</summary>
    public static string SaatMetni(object? deger)
    {
        if (deger is DateTime t) return t.ToString("HH:mm", Inv);
        if (deger is TimeSpan ts) return ts.ToString(@"hh\:mm", Inv);
        var s = Metin(deger).Trim();
        if (s.Length > 10 && s[10] is ' ' or 'T') s = s[11..];
        var p = s.Split(':');
        return p.Length >= 2 && int.TryParse(p[0], Inv, out var sa) && int.TryParse(p[1], Inv, out var dk)
            ? sa.ToString("00", Inv) + ":" + dk.ToString("00", Inv) : s;
    }

    static DateTime TarihOf(string tarih) => DateTime.ParseExact(Gun(tarih), "yyyy-MM-dd", Inv);

    /// <summary>Tarihin haftasının pazartesisi.</summary>
    public static string HaftaBasi(string tarih)
    {
        var t = TarihOf(tarih);
        return t.AddDays(-(((int)t.DayOfWeek + 6) % 7)).ToString("yyyy-MM-dd", Inv);
    }

    /// <summary>a'dan b'ye gün sayısı (b önceyse eksi).</summary>
    public static int GunArasi(string a, string b) => (int)(TarihOf(b) - TarihOf(a)).TotalDays;

    /// <summary>Seansın başlangıç anı: tarih + başlangıç saati.</summary>
    public static DateTime SeansZamani(Kayit s) =>
        DateTime.ParseExact(Gun(s["tarih"]) + " " + SaatMetni(s["baslangic_saati"]), "yyyy-MM-dd HH:mm", Inv);

    public static DateTime Simdi() => Saat.Simdi;

    public static decimal Yuvarla(decimal x, int basamak = 2) => Math.Round(x, basamak, MidpointRounding.AwayFromZero);

    /// <summary>Sayısal ayar; yoksa ya da sayı değilse varsayılan.</summary>
    public static decimal Ayar(Uygulama app, string anahtar, decimal varsayilan) =>
        decimal.TryParse(app.Ayar(anahtar), NumberStyles.Number, Inv, out var d) ? d : varsayilan;

    /// <summary>WhatsApp bağlantısı (wa.me); numara kullanılamıyorsa "".</summary>
    public static string WhatsAppLink(string? telefon, string mesaj)
    {
        var r = new string((telefon ?? "").Where(char.IsAsciiDigit).ToArray());
        if (r.StartsWith("00")) r = r[2..];
        if (r.Length == 11 && r[0] == '0') r = "9" + r;
        else if (r.Length == 10 && r[0] == '5') r = "90" + r;
        if (r.Length != 12 || !r.StartsWith("905")) return "";
        return "https://wa.me/" + r + "?text=" + Uri.EscapeDataString(mesaj ?? "");
    }

    // ---------------- roller ----------------
    public static bool EgitmenMi(Uygulama app) => app.Kimlik.Rol == "egitmen";

    /// <summary>Oturumdaki kullanıcının eğitmen kaydı; yoksa null.</summary>
    public static long? EgitmenId(Uygulama app) => app.Kimlik.KullaniciId is long k
        && app.Db.DegerTam("SELECT COALESCE(MAX(`id`), 0) FROM `egitmen` WHERE `kullanici_id` = ?", k) is var id and > 0 ? id : null;

    /// <summary>Eğitmenin üyeleri: derslerinde rezervasyonu olanlar ve ölçümünü aldıkları.</summary>
    public static List<long> EgitmenUyeleri(Uygulama app) => app.Db.Satirlar(
        "SELECT DISTINCT r.`uye_id` AS `id` FROM `rezervasyon` r JOIN `ders_seans` s ON s.`id` = r.`ders_seans_id` WHERE s.`egitmen_id` = ? "
        + "UNION SELECT `uye_id` FROM `olcum` WHERE `egitmen_id` = ?", EgitmenId(app) ?? 0, EgitmenId(app) ?? 0).Select(r => r.Id).ToList();

    /// <summary>Yönetici mi.</summary>
    public static bool Yetkili(Uygulama app) => app.Kimlik.Yonetici;

    // ---------------- listeler ----------------
    public static readonly (string, string)[] Seviyeler = [("baslangic", "Başlangıç"), ("orta", "Orta"), ("ileri", "İleri")];
    public static readonly Dictionary<string, int> SeviyeSira = new() { ["baslangic"] = 1, ["orta"] = 2, ["ileri"] = 3 };
    public static readonly Dictionary<string, string> AletTurleri = new() { ["reformer"] = "Reformer", ["tower"] = "Tower", ["chair"] = "Chair" };
    public static readonly Dictionary<string, string> Kategoriler = new()
    {
        ["grup_reformer"] = "Grup reformer", ["grup_mat"] = "Grup mat", ["hamile"] = "Hamile pilates", ["ozel_ders"] = "Özel ders",
    };
}
