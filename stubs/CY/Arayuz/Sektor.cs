// CY platformunun yerine geçen parça (stand-in): sektör modülünün temel sınıfı ve sayfa bağlamı.
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Bir sektör modülü: marka, ilk açılış metinleri, davranışlar ve ekran senaryoları.</summary>
public abstract class ArayuzSektoru
{
    public abstract string GirisBasligi { get; }
    public abstract string FirmaEtiketi { get; }
    public abstract string FirmaOrnegi { get; }
    public abstract string DemoFirmaAdi { get; }
    public abstract Marka Marka { get; }
    public abstract void Davranislar(Davranis d);
    public virtual IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app) => Enumerable.Empty<EkranSenaryosu>();
}

public sealed class Marka
{
    public string Ad { get; set; } = "";
    public string AsciiAd { get; set; } = "";
    public string UrunKodu { get; set; } = "";
    public string Sektor { get; set; } = "";
    public string Slogan { get; set; } = "";
    public string Renk { get; set; } = "#333333";
    public string Ikon { get; set; } = "";
    public string Surum { get; set; } = "";
    /// <summary>"ikon|metin" biçiminde giriş ekranı maddeleri.</summary>
    public string[] GirisMaddeleri { get; set; } = [];
}

/// <summary>Ekran görüntüsü alınacak bir sayfa: hedef "s:sayfa", bağımsız değişkenler anonim nesneden.</summary>
public sealed class EkranSenaryosu(string kod, string hedef, object arguman)
{
    public string Kod { get; } = kod;
    public string Hedef { get; } = hedef;
    public object Arguman { get; } = arguman;
}

/// <summary>Sayfaya ya da rapora verilen bağlam: adlı parametreler ve yeniden çizim.</summary>
public sealed class SayfaBaglami
{
    public Dictionary<string, string?> Parametreler { get; } = new();
    public long? Id { get; set; }
    /// <summary>Sayfayı yeniden çizen eylem (ana pencere bağlar).</summary>
    public Action? YenileIstegi { get; set; }

    public SayfaBaglami(object? arguman = null)
    {
        foreach (var (ad, deger) in Argumanlar(arguman)) Parametreler[ad] = deger;
    }

    /// <summary>Anonim nesnenin özellikleri (ad, ham değer).</summary>
    internal static IEnumerable<(string Ad, object? Deger)> Ozellikler(object? o) =>
        o is null ? [] : o.GetType().GetProperties().Select(p => (p.Name, p.GetValue(o)));

    /// <summary>Anonim nesnenin özelliklerini ad → metin olarak verir.</summary>
    static IEnumerable<(string Ad, string? Deger)> Argumanlar(object? arguman) =>
        Ozellikler(arguman).Select(x => (x.Ad, x.Deger switch
        {
            null => null,
            DateTime t => t.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
            var v => v.ToString(),
        }));

    public string? Al(string ad) => Parametreler.TryGetValue(ad, out var v) ? v : null;
    public void Yenile() => YenileIstegi?.Invoke();
}
