// CY platformunun yerine geçen parça (stand-in): gezinme, iletiler, korumalı kayıt işlemleri ve sayfa sonucu.
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Bir sayfanın sonucu: içerik, başlık, alt başlık ve başlık satırındaki düğmeler.</summary>
public sealed class SayfaIcerigi(UIElement icerik, string baslik = "")
{
    public UIElement Icerik { get; } = icerik;
    public string Baslik { get; set; } = baslik;
    public string AltBaslik { get; set; } = "";
    public List<UIElement> Aksiyonlar { get; } = new();
}

/// <summary>Ana pencereye giden gezinme; ana pencere yoksa (ekran görüntüsü kipi) hiçbir şey yapmaz.</summary>
public static class Gezgin
{
    /// <summary>Sektörün sayfasını ya da raporunu açar; arguman anonim nesnedir, özellik adları sayfanın okuduğu adlardır.</summary>
    public static void Sayfa(string sayfa, object? arguman = null) => AnaPencere.Aktif?.SayfaAc(sayfa, arguman);

    /// <summary>Boş kayıt formu (onDeger'in özellikleri alanları doldurur); kaydedilirse yeni kaydın id'si.</summary>
    public static long? YeniKayit(string tablo, object? onDeger = null) =>
        AnaPencere.Aktif is { } a ? KayitFormu.Ac(a.App, tablo, 0, onDeger) : null;

    /// <summary>Tablonun listesi; filtre'nin özellikleri sütun = değer koşuludur.</summary>
    public static void Liste(string tablo, object? filtre = null) => AnaPencere.Aktif?.ListeAc(tablo, filtre);

    public static void Ac(string tablo, long id)
    {
        if (AnaPencere.Aktif is { } a) KayitFormu.Ac(a.App, tablo, id, null);
    }

    /// <summary>Kaydı düzenler; kaydedildiyse true.</summary>
    public static bool Duzenle(string tablo, long id) => AnaPencere.Aktif is { } a && KayitFormu.Ac(a.App, tablo, id, null) != null;
}

public static class Ileti
{
    /// <summary>Adresi (web bağlantısı ya da dosya) sistemin varsayılan programıyla açar.</summary>
    public static void Baglanti(string url)
    {
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch (Exception e) { MessageBox.Show(url + "\n" + e.Message, "Açılamadı", MessageBoxButton.OK, MessageBoxImage.Warning); }
    }

    /// <summary>Evet/hayır sorusu, düğmeler verilen metinlerle; evet seçilirse true.</summary>
    public static bool Sor(string soru, string baslik, string evet, string hayir)
    {
        var w = Pencere.Yeni(baslik, 440);
        bool sonuc = false;
        var hayirB = Ui.Buton(hayir, "ikincil", "", w.Close);
        hayirB.IsCancel = true;
        var dugmeler = Ui.Yatay(8, Ui.Buton(evet, "ana", "", () => { sonuc = true; w.Close(); }), hayirB);
        dugmeler.HorizontalAlignment = HorizontalAlignment.Right;
        w.Content = Pencere.Govde(Ui.Yazi(soru, wrap: true), dugmeler);
        w.ShowDialog();
        return sonuc;
    }
}

public static class KayitIslemleri
{
    /// <summary>İşi çalıştırır; hata olursa (kural reddi ya da başka) iletisini hata bildirimi olarak gösterir ve false döner.</summary>
    public static bool Dene(Uygulama app, Action islem)
    {
        try
        {
            islem();
            return true;
        }
        catch (Exception e)
        {
            app.Bildir("hata", e is Hata ? e.Message : "Beklenmeyen hata: " + e.Message);
            return false;
        }
    }

    /// <summary>Tablonun değiştiğini duyurur: ana pencere o tabloyu (ya da panoyu) gösteriyorsa yeniden çizer.</summary>
    public static void Duyur(string tablo, long id = 0) => AnaPencere.Aktif?.Duyur(tablo, id);
}

/// <summary>Küçük pencere yardımcıları (soru, ilk kurulum, giriş, kayıt formu).</summary>
static class Pencere
{
    /// <summary>Etkin pencerenin üstünde açılan düz pencere.</summary>
    internal static Window Yeni(string baslik, double genislik)
    {
        var w = new Window { Title = baslik, Width = genislik, SizeToContent = SizeToContent.Height, ShowInTaskbar = false };
        SahipAta(w);
        return w;
    }

    internal static void SahipAta(Window w)
    {
        var sahip = Application.Current?.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive && x != w);
        if (sahip != null) { w.Owner = sahip; w.WindowStartupLocation = WindowStartupLocation.CenterOwner; }
        else w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }

    internal static Border Govde(params UIElement?[] ogeler) => new() { Padding = new Thickness(20), Child = Ui.Dikey(12, ogeler) };

    internal static StackPanel Satir(string etiket, UIElement girdi) => Ui.Dikey(3, Ui.Yazi(etiket, true, 12), girdi);

    /// <summary>Hata iletisi kutusu.</summary>
    internal static void HataGoster(Window? sahip, string mesaj)
    {
        if (sahip != null) MessageBox.Show(sahip, mesaj, sahip.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        else MessageBox.Show(mesaj, "Hata", MessageBoxButton.OK, MessageBoxImage.Warning);
    }
}
