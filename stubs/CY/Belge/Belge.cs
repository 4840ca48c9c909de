// CY platformunun yerine geçen parça (stand-in): belgeler (düz HTML), belge biçimleri, Excel dışa aktarma.
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using CY.Veri;

namespace CY.Belge;

public enum Hiza { Sola, Ortala, Saga }

/// <summary>Belgenin altındaki imza yeri; alanları düz metindir (çağıranlar adı kaçırmadan verir, `**` işlenmez).</summary>
public sealed record Signature(string Baslik, string Ad, string ImzaEtiketi = "İmza");

/// <summary>Belgeyi düz bir HTML dosyası olarak kurar. Metinler HTML'e kaçırılır, `**x**` kalın yazılır.</summary>
public sealed class BelgeYazici
{
    readonly StringBuilder govde = new();

    public BelgeYazici(string baslik, string? firma = null)
    {
        Baslik = baslik;
        Firma = firma;
    }

    public string Baslik { get; }
    public string? Firma { get; }

    static string Kac(string metin) => metin.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");

    /// <summary>Kaçırır, `**x**` → &lt;b&gt;x&lt;/b&gt;; Kacis'in araya koyduğu görünmez ayraçlar atılır.</summary>
    static string Bic(string? metin) =>
        Regex.Replace(Kac(metin ?? ""), @"\*\*(.+?)\*\*", "<b>$1</b>", RegexOptions.Singleline)
            .Replace(BelgeBicim.Ayrac, "").Replace("\n", "<br>");

    BelgeYazici Ekle(string html) { govde.Append(html).Append('\n'); return this; }

    static string HizaCss(Hiza hiza) => hiza switch { Hiza.Ortala => "center", Hiza.Saga => "right", _ => "left" };

    public void Paragraf(string metin, Hiza hiza = Hiza.Sola) => Ekle($"<p style=\"text-align:{HizaCss(hiza)}\">{Bic(metin)}</p>");

    public void IkiSutun(Action<BelgeYazici> sol, Action<BelgeYazici> sag)
    {
        Ekle("<div class=\"sutunlar\"><div class=\"sutun\">");
        sol(this);
        Ekle("</div><div class=\"sutun\">");
        sag(this);
        Ekle("</div></div>");
    }

    public void Kutu(string baslik, Action<BelgeYazici> icerik)
    {
        Ekle($"<section class=\"kutu\"><h2>{Bic(baslik)}</h2>");
        icerik(this);
        Ekle("</section>");
    }

    public void TanimTablosu(IEnumerable<(string, string)> satirlar) =>
        Ekle("<table class=\"tanim\">" + string.Concat(satirlar.Select(s => $"<tr><th>{Bic(s.Item1)}</th><td>{Bic(s.Item2)}</td></tr>")) + "</table>");

    public void Tablo(string[] basliklar, IEnumerable<string[]> satirlar, int[]? sagdakiler = null)
    {
        string Hucre(string etiket, string metin, int i) =>
            $"<{etiket}{(sagdakiler?.Contains(i) == true ? " class=\"sag\"" : "")}>{Bic(metin)}</{etiket}>";
        Ekle("<table class=\"liste\"><thead><tr>" + string.Concat(basliklar.Select((b, i) => Hucre("th", b, i))) + "</tr></thead><tbody>"
            + string.Concat(satirlar.Select(s => "<tr>" + string.Concat(s.Select((h, i) => Hucre("td", h, i))) + "</tr>")) + "</tbody></table>");
    }

    public void Toplamlar(IEnumerable<(string, string)> satirlar) =>
        Ekle("<table class=\"toplam\">" + string.Concat(satirlar.Select(s => $"<tr><th>{Bic(s.Item1)}</th><td>{Bic(s.Item2)}</td></tr>")) + "</table>");

    public void Not(string metin) => Ekle($"<p class=\"not\">{Bic(metin)}</p>");

    public void Imzalar(params Signature[] imzalar) =>
        Ekle("<div class=\"imzalar\">" + string.Concat(imzalar.Select(i =>
            $"<div class=\"imza\"><div class=\"baslik\">{Kac(i.Baslik)}</div><div>{Kac(i.Ad)}</div><div class=\"cizgi\">{Kac(i.ImzaEtiketi)}</div></div>")) + "</div>");

    const string Stil = """
        body { font-family: sans-serif; font-size: 10.5pt; max-width: 800px; margin: 24px auto; color: #222; }
        h1 { font-size: 16pt; margin: 0 0 12px; } h2 { font-size: 11pt; margin: 0 0 6px; }
        .firma { color: #555; } .sutunlar { display: flex; gap: 12px; } .sutun { flex: 1; }
        .kutu { border: 1px solid #bbb; padding: 8px 10px; margin: 10px 0; }
        table { border-collapse: collapse; width: 100%; } th, td { text-align: left; padding: 3px 6px; vertical-align: top; }
        .tanim th { width: 38%; font-weight: normal; color: #555; } .liste th, .liste td { border-bottom: 1px solid #ddd; }
        .toplam { width: auto; margin: 8px 0 8px auto; } .toplam td, .sag { text-align: right; }
        .not { font-size: 9pt; color: #555; } .imzalar { display: flex; gap: 40px; margin-top: 36px; } .imza { flex: 1; }
        .imza .baslik { font-weight: bold; } .cizgi { margin-top: 48px; border-top: 1px solid #888; color: #555; font-size: 9pt; }
        """;

    /// <summary>Tam HTML belgesi.</summary>
    public string Html() =>
        $"<!DOCTYPE html>\n<html lang=\"tr\"><head><meta charset=\"utf-8\"><title>{Kac(Baslik)}</title><style>\n{Stil}</style></head><body>\n"
        + (string.IsNullOrWhiteSpace(Firma) ? "" : $"<div class=\"firma\">{Kac(Firma)}</div>\n")
        + $"<h1>{Bic(Baslik)}</h1>\n{govde}</body></html>\n";

    /// <summary>HTML'i dosyaya yazar (UTF-8); yazılan dosyanın tam yolunu döndürür.</summary>
    public string Kaydet(string dosya)
    {
        var yol = Path.GetFullPath(dosya);
        Directory.CreateDirectory(Path.GetDirectoryName(yol)!);
        File.WriteAllText(yol, Html(), new UTF8Encoding(false));
        return yol;
    }
}

/// <summary>Belge metinleri için biçimler. (`using static` ile içe alınır: SessionRules'un adlarını taşımamalı.)</summary>
public static class BelgeBicim
{
    /// <summary>Kacis'in her yıldızdan sonra koyduğu görünmez ayraç (sıfır genişlikli boşluk).</summary>
    internal const string Ayrac = "\u200B";

    /// <summary>Kullanıcı metnindeki yıldızları etkisizleştirir: BelgeYazici onları `**kalın**` işareti saymaz, olduğu gibi basar.</summary>
    public static string Kacis(string metin) => metin.Replace("*", "*" + Ayrac);

    static readonly string[] Birler = { "", "bir", "iki", "üç", "dört", "beş", "altı", "yedi", "sekiz", "dokuz" };
    static readonly string[] Onlar = { "", "on", "yirmi", "otuz", "kırk", "elli", "altmış", "yetmiş", "seksen", "doksan" };
    static readonly string[] Basamaklar = { "", "bin", "milyon", "milyar", "trilyon", "katrilyon" };

    /// <summary>0 … 999 arası, "yüz" / "bin" önüne "bir" gelmez (bin için çağıran bakar).</summary>
    static IEnumerable<string> Uclu(int n)
    {
        if (n >= 100) { if (n / 100 > 1) yield return Birler[n / 100]; yield return "yüz"; }
        if (n / 10 % 10 > 0) yield return Onlar[n / 10 % 10];
        if (n % 10 > 0) yield return Birler[n % 10];
    }

    static string Sayiyla(decimal tam)
    {
        if (tam == 0) return "sıfır";
        var parcalar = new List<string>();
        for (int i = 0; tam > 0; i++, tam = decimal.Truncate(tam / 1000))
        {
            int grup = (int)(tam % 1000);
            if (grup == 0) continue;
            var s = i == 1 && grup == 1 ? new List<string>() : Uclu(grup).ToList();
            if (i > 0) s.Add(Basamaklar[i]);
            parcalar.Insert(0, string.Join(" ", s));
        }
        return string.Join(" ", parcalar);
    }

    /// <summary>Tutarın yazıyla hâli: 1250,50 → "Bin iki yüz elli Türk lirası elli kuruş".</summary>
    public static string Yaziyla(decimal tutar)
    {
        tutar = Math.Round(tutar, 2, MidpointRounding.AwayFromZero);
        decimal mutlak = Math.Abs(tutar), lira = decimal.Truncate(mutlak);
        int kurus = (int)((mutlak - lira) * 100);
        string metin = lira == 0 && kurus > 0 ? "" : Sayiyla(lira) + " Türk lirası";
        if (kurus > 0) metin += (metin.Length > 0 ? " " : "") + Sayiyla(kurus) + " kuruş";
        if (tutar < 0) metin = "eksi " + metin;
        return char.ToUpper(metin[0], TurkishFormat.Kultur) + metin[1..];
    }

    /// <summary>"05551234567", "+90 555 123 45 67", "5551234567" → "0555 123 45 67"; tanınmayan numara olduğu gibi döner.</summary>
    public static string TelefonBicim(string telefon)
    {
        var r = new string((telefon ?? "").Where(char.IsAsciiDigit).ToArray());
        if (r.Length == 12 && r.StartsWith("90")) r = r[2..];
        if (r.Length == 10 && r[0] != '0') r = "0" + r;
        return r.Length == 11 && r[0] == '0' ? $"{r[..4]} {r[4..7]} {r[7..9]} {r[9..]}" : telefon ?? "";
    }
}

/// <summary>Tabloyu Excel dosyası olarak dışa aktarır.</summary>
public static class DisaAktar
{
    /// <summary>Belgelerim/SeansKapi klasörü (yoksa geçici klasör).</summary>
    public static string Klasor()
    {
        var kok = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        return Path.Combine(string.IsNullOrEmpty(kok) ? Path.GetTempPath() : kok, "SeansKapi");
    }

    /// <summary>Başlık satırı ve satırlarla bir .xlsx yazar; yazılan dosyanın yolunu bildirir ve döndürür.</summary>
    public static string Tablo(Uygulama app, string dosyaAdi, string baslik, string[] basliklar, List<IReadOnlyList<object?>> satirlar)
    {
        var ad = string.Concat(dosyaAdi.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        var yol = Path.Combine(Klasor(), ad.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ? ad : ad + ".xlsx");
        Directory.CreateDirectory(Path.GetDirectoryName(yol)!);

        using var kitap = new XLWorkbook();
        var sayfaAdi = string.Concat(baslik.Where(c => "[]:*?/\\".IndexOf(c) < 0)).Trim();
        var ws = kitap.Worksheets.Add(sayfaAdi.Length == 0 ? "Sayfa1" : sayfaAdi[..Math.Min(31, sayfaAdi.Length)]);
        for (int j = 0; j < basliklar.Length; j++) ws.Cell(1, j + 1).Value = basliklar[j];
        ws.Row(1).Style.Font.Bold = true;
        for (int i = 0; i < satirlar.Count; i++)
            for (int j = 0; j < satirlar[i].Count; j++)
            {
                var hucre = ws.Cell(i + 2, j + 1);
                switch (satirlar[i][j])
                {
                    case null: break;
                    case decimal m: hucre.Value = m; hucre.Style.NumberFormat.Format = "#,##0.00"; break;
                    case double d: hucre.Value = d; hucre.Style.NumberFormat.Format = "#,##0.00"; break;
                    case float f: hucre.Value = f; hucre.Style.NumberFormat.Format = "#,##0.00"; break;
                    case long or int or short: hucre.Value = Convert.ToInt64(satirlar[i][j], CultureInfo.InvariantCulture); break;
                    case bool b: hucre.Value = b; break;
                    case DateTime t: hucre.Value = t; hucre.Style.DateFormat.Format = t.TimeOfDay == TimeSpan.Zero ? "dd.mm.yyyy" : "dd.mm.yyyy hh:mm"; break;
                    case var v: hucre.Value = Convert.ToString(v, CultureInfo.InvariantCulture); break;
                }
            }
        ws.SheetView.FreezeRows(1);
        ws.Columns().AdjustToContents();
        kitap.SaveAs(yol);
        app.Bildir("basari", baslik + " kaydedildi: " + yol);
        return yol;
    }
}

/// <summary>Kayıt için şemadaki (`cy_belge`) ve sektörün kaydettiği belgeleri üretir.</summary>
public static class BelgeUretici
{
    /// <summary>Tablonun belgelerinden bu kayıt için koşulu (BelgeKosulu) tutan ve yazıcısı kayıtlı olanlar.</summary>
    public static List<(string Kod, string Ad)> Uygunlar(Uygulama app, string tablo, Kayit kayit) =>
        app.Db.Satirlar("SELECT `kod`, `ad` FROM `cy_belge` WHERE `tablo` = ?", tablo)
            .Select(r => (Kod: r.Metin("kod"), Ad: r.Metin("ad")))
            .Where(b => app.Davranis.Belgeler.ContainsKey(b.Kod)
                && (!app.Davranis.BelgeKosullari.TryGetValue(b.Kod, out var kosul) || kosul(kayit, app)))
            .ToList();

    /// <summary>Belgeyi yazar, klasöre "kod-id.html" olarak kaydeder ve dosyanın yolunu döndürür.</summary>
    public static string Uret(Uygulama app, string belge, Kayit kayit, string klasor)
    {
        if (!app.Davranis.Belgeler.TryGetValue(belge, out var yaz)) throw new Hata("Belge tanımlı değil: " + belge);
        var b = new BelgeYazici(app.Db.DegerMetin("SELECT `ad` FROM `cy_belge` WHERE `kod` = ?", belge) ?? belge, app.Ayar("firma_adi"));
        yaz(b, kayit, app);
        return b.Kaydet(Path.Combine(klasor, belge + "-" + kayit.Id.ToString(CultureInfo.InvariantCulture) + ".html"));
    }
}
