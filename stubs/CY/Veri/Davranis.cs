// CY platformunun yerine geçen parça (stand-in): sektör modülünün davranış kayıt defteri.
using CY.Arayuz;
using CY.Belge;

namespace CY.Veri;

/// <summary>Sektörün kancaları, sanal alanları, sayfaları, raporları, belgeleri, demosu ve testleri.
/// Arayüz döndüren temsilciler `object` türündedir (testler WPF yüklemeden çalışsın diye).</summary>
public sealed class Davranis
{
    public readonly Dictionary<string, List<(string Alan, Func<Kayit, Uygulama, object?> Hesap)>> Sanallar = new();
    public readonly Dictionary<string, List<Func<Kayit, Uygulama, object>>> Detaylar = new();
    public readonly Dictionary<string, Func<Kayit, Uygulama, string?>> Renkler = new();
    public readonly Dictionary<string, List<Action<Kayit, Kayit?, Uygulama, Kayit[]>>> Oncesi = new(), Sonrasi = new();
    public readonly Dictionary<string, List<Action<Kayit, Uygulama>>> SilOncesi = new(), SilSonrasi = new();
    public readonly Dictionary<string, Func<Uygulama, Kosul?>> ListeKosullari = new();
    public readonly Dictionary<string, Dictionary<string, Func<Uygulama, object?>>> Varsayilanlar = new();
    public readonly SortedDictionary<int, Func<Uygulama, object>> Panolar = new();
    public readonly Dictionary<string, Func<Uygulama, SayfaBaglami, object>> Raporlar = new(), Sayfalar = new();
    public readonly Dictionary<string, Func<Kayit, Uygulama, bool>> BelgeKosullari = new();
    public readonly Dictionary<string, Action<BelgeYazici, Kayit, Uygulama>> Belgeler = new();
    public readonly Dictionary<string, string> IslemAdlari = new();
    public readonly Dictionary<string, Action<Uygulama>> Testler = new();
    public Action<Uygulama>? DemoVeri;

    static List<T> Liste<T>(Dictionary<string, List<T>> d, string tablo) =>
        d.TryGetValue(tablo, out var l) ? l : d[tablo] = new List<T>();

    public void Sanal(string tablo, string alan, Func<Kayit, Uygulama, object?> hesap) => Liste(Sanallar, tablo).Add((alan, hesap));
    public void DetayEk(string tablo, Func<Kayit, Uygulama, object> panel) => Liste(Detaylar, tablo).Add(panel);
    public void SatirRengi(string tablo, Func<Kayit, Uygulama, string?> renk) => Renkler[tablo] = renk;
    public void KaydetOnce(string tablo, Action<Kayit, Kayit?, Uygulama, Kayit[]> kanca) => Liste(Oncesi, tablo).Add(kanca);
    public void KaydetSonra(string tablo, Action<Kayit, Kayit?, Uygulama, Kayit[]> kanca) => Liste(Sonrasi, tablo).Add(kanca);
    public void SilOnce(string tablo, Action<Kayit, Uygulama> kanca) => Liste(SilOncesi, tablo).Add(kanca);
    public void SilSonra(string tablo, Action<Kayit, Uygulama> kanca) => Liste(SilSonrasi, tablo).Add(kanca);
    public void ListeKosul(string tablo, Func<Uygulama, Kosul?> kosul) => ListeKosullari[tablo] = kosul;
    public void Varsayilan(string tablo, string alan, Func<Uygulama, object?> deger)
    {
        if (!Varsayilanlar.TryGetValue(tablo, out var d)) Varsayilanlar[tablo] = d = new();
        d[alan] = deger;
    }
    public void PanoOzel(int sira, Func<Uygulama, object> pano) => Panolar[sira] = pano;
    public void Rapor(string anahtar, Func<Uygulama, SayfaBaglami, object> rapor) => Raporlar[anahtar] = rapor;
    public void Sayfa(string anahtar, Func<Uygulama, SayfaBaglami, object> sayfa) => Sayfalar[anahtar] = sayfa;
    public void BelgeKosulu(string belge, Func<Kayit, Uygulama, bool> kosul) => BelgeKosullari[belge] = kosul;
    public void BelgeYaz(string belge, Action<BelgeYazici, Kayit, Uygulama> yaz) => Belgeler[belge] = yaz;
    public void IslemAdi(string kod, string ad) => IslemAdlari[kod] = ad;
    public void Demo(Action<Uygulama> tohum) => DemoVeri = tohum;
    public void Test(string ad, Action<Uygulama> test) => Testler[ad] = test;
}
