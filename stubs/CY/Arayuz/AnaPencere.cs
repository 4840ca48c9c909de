// CY platformunun yerine geçen parça (stand-in): ana pencere — menü, pano, sayfalar, raporlar, kayıt listeleri, bildirimler.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CY.Veri;

namespace CY.Arayuz;

sealed class AnaPencere : Window
{
    /// <summary>Gezgin ve KayitIslemleri.Duyur bu pencereye ulaşır.</summary>
    internal static AnaPencere? Aktif;

    static readonly Dictionary<string, string> Basliklar = new()
    {
        ["program"] = "Ders programı", ["seans-masasi"] = "Seans masası", ["takip"] = "Takip", ["hakedis"] = "Hakediş",
        ["ertelenmis-gelir"] = "Ertelenmiş gelir", ["borc-yaslandirma"] = "Borç yaşlandırma",
    };

    internal readonly Uygulama App;
    readonly Border alan = new();
    readonly Border durum = new() { BorderThickness = new Thickness(0, 1, 0, 0), Padding = new Thickness(12, 6, 12, 6), Visibility = Visibility.Collapsed };
    readonly TextBlock durumYazi = new() { TextWrapping = TextWrapping.Wrap };
    readonly DispatcherTimer durumSaati = new() { Interval = TimeSpan.FromSeconds(8) };
    Action? yenidenCiz;
    string? gosterilenTablo;
    bool panoda, duyuruda;

    internal AnaPencere(Uygulama app, ArayuzSektoru sektor)
    {
        App = app;
        Aktif = this;
        Title = sektor.Marka.Ad + " — " + app.Ayar("firma_adi");
        Width = 1280;
        Height = 800;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        var menu = new Border { Width = 220, Child = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = MenuKur() } };
        menu.SetResourceReference(Border.BackgroundProperty, "HeaderBrush");
        alan.SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
        durum.Child = durumYazi;
        DockPanel.SetDock(durum, Dock.Bottom);
        DockPanel.SetDock(menu, Dock.Left);
        Content = new DockPanel { Children = { durum, menu, alan } };

        app.BildirimGeldi += Bildirim;
        durumSaati.Tick += (_, _) => { durumSaati.Stop(); durum.Visibility = Visibility.Collapsed; };
        Closed += (_, _) => { app.BildirimGeldi -= Bildirim; durumSaati.Stop(); Aktif = null; };
        Pano();
    }

    internal static string Baslik(string anahtar) => Basliklar.GetValueOrDefault(anahtar) ?? anahtar;

    UIElement MenuKur()
    {
        var m = Ui.Dikey(2);
        m.Margin = new Thickness(8);
        void Oge(string baslik, Action ac)
        {
            var b = Ui.Buton(baslik, "hayalet", "", ac);
            b.HorizontalContentAlignment = HorizontalAlignment.Left;
            m.Children.Add(b);
        }
        void Bolum(string baslik)
        {
            var y = Ui.Yazi(baslik, true, 11.5, true);
            y.Margin = new Thickness(10, 12, 0, 2);
            m.Children.Add(y);
        }
        Oge("Pano", Pano);
        foreach (var k in App.Davranis.Sayfalar.Keys) Oge(Baslik(k), () => SayfaAc(k, null));
        if (App.Davranis.Raporlar.Count > 0) Bolum("Raporlar");
        foreach (var k in App.Davranis.Raporlar.Keys) Oge(Baslik(k), () => SayfaAc(k, null));
        Bolum("Kayıtlar");
        foreach (var t in App.Db.Satirlar("SELECT * FROM `cy_tablo` ORDER BY `baslik`").ToList())
        {
            var tablo = t.Metin("tablo");
            if (App.Kimlik.Izin(tablo, "oku")) Oge(t.Metin("baslik"), () => ListeAc(tablo, null));
        }
        return m;
    }

    void Goster(UIElement sahne, Action yenile, string? tablo = null, bool pano = false)
    {
        alan.Child = sahne;
        yenidenCiz = yenile;
        gosterilenTablo = tablo;
        panoda = pano;
    }

    /// <summary>Sayfanın sonucunu (SayfaIcerigi ya da düz öğe) başlık satırı ve kaydırılabilir gövdeyle sarar.</summary>
    internal static UIElement Sahne(object sonuc, string varsayilanBaslik)
    {
        var s = sonuc as SayfaIcerigi;
        var aksiyonlar = Ui.Yatay(8, s?.Aksiyonlar.ToArray() ?? []);
        aksiyonlar.VerticalAlignment = VerticalAlignment.Center;
        DockPanel.SetDock(aksiyonlar, Dock.Right);
        var basliklar = Ui.Dikey(2, Ui.Yazi(s is { Baslik.Length: > 0 } ? s.Baslik : varsayilanBaslik, false, 20, true),
            s is { AltBaslik.Length: > 0 } ? Ui.Yazi(s.AltBaslik, true, 13) : null);
        var ust = new DockPanel { Margin = new Thickness(20, 16, 20, 8), Children = { aksiyonlar, basliklar } };
        DockPanel.SetDock(ust, Dock.Top);
        var govde = s?.Icerik ?? sonuc as UIElement ?? Ui.Yazi(Convert.ToString(sonuc) ?? "", wrap: true);
        var kaydir = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = new Border { Padding = new Thickness(20, 8, 20, 20), Child = govde },
        };
        return new DockPanel { Children = { ust, kaydir } };
    }

    internal static UIElement Guvenli(Func<UIElement> ciz)
    {
        try { return ciz(); }
        catch (Exception e) { return Ui.Uyari(e.Message, "hata"); }
    }

    void Pano()
    {
        var y = Ui.Dikey(16);
        foreach (var pano in App.Davranis.Panolar.Values) y.Children.Add(Ui.Kart(Guvenli(() => (UIElement)pano(App))));
        if (App.Davranis.Panolar.Count == 0) y.Children.Add(Ui.Bos("Pano boş.", "izgara"));
        Goster(Sahne(new SayfaIcerigi(y, "Pano") { AltBaslik = App.Ayar("firma_adi") ?? "" }, "Pano"), Pano, pano: true);
    }

    /// <summary>Sektörün sayfası ya da raporu; Yenile aynı bağlamla (sayfanın yazdığı parametrelerle) yeniden çizer.</summary>
    internal void SayfaAc(string anahtar, object? arguman)
    {
        var fn = App.Davranis.Sayfalar.GetValueOrDefault(anahtar) ?? App.Davranis.Raporlar.GetValueOrDefault(anahtar);
        if (fn is null) { App.Bildir("hata", "Sayfa bulunamadı: " + anahtar); return; }
        var b = new SayfaBaglami(arguman);
        void Ciz()
        {
            object sonuc;
            try { sonuc = fn(App, b); }
            catch (Exception e) { sonuc = Ui.Uyari(e.Message, "hata"); }
            Goster(Sahne(sonuc, Baslik(anahtar)), Ciz);
        }
        b.YenileIstegi = Ciz;
        Ciz();
    }

    /// <summary>Kayıt listesi: filtre'nin özellikleri eşitlik koşulu; satıra tıklayınca kayıt formu, yazma izniyle Yeni ve Sil.</summary>
    internal void ListeAc(string tablo, object? filtre)
    {
        if (!App.Kimlik.Izin(tablo, "oku")) { App.Bildir("uyari", "Bu listeyi görme yetkiniz yok."); return; }
        var baslik = App.Db.DegerMetin("SELECT `baslik` FROM `cy_tablo` WHERE `tablo` = ?", tablo) ?? tablo;
        void Ciz()
        {
            var sayfa = new SayfaIcerigi(Guvenli(() => ListeTablosu(tablo, filtre)), baslik)
            {
                AltBaslik = string.Join(", ", SayfaBaglami.Ozellikler(filtre).Select(x => KayitFormu.Etiket(x.Ad) + ": " + App.Goster(tablo, x.Ad, x.Deger))),
            };
            if (App.Kimlik.Izin(tablo, "yaz")) sayfa.Aksiyonlar.Add(Ui.Buton("Yeni", "ana", "ekle", () => KayitFormu.Ac(App, tablo, 0, filtre)));
            Goster(Sahne(sayfa, baslik), Ciz, tablo);
        }
        Ciz();
    }

    UIElement ListeTablosu(string tablo, object? filtre)
    {
        var kosul = new Kosul();
        foreach (var (ad, deger) in SayfaBaglami.Ozellikler(filtre)) kosul[ad] = deger;
        var kayitlar = App.Listele(tablo, kosul, "`id` DESC", 500);
        var kolonlar = App.Kolonlar(tablo).Select(k => k.Ad).Where(k => k is not ("olusturma" or "olusturan_id"))
            .Concat(App.Davranis.Sanallar.GetValueOrDefault(tablo)?.Select(s => s.Alan) ?? []).ToList();
        var secimli = App.Db.Satirlar("SELECT DISTINCT `alan` FROM `cy_secim` WHERE `tablo` = ?", tablo).Select(r => r.Metin("alan")).ToHashSet();
        var tablolar = App.Db.Satirlar("SELECT `tablo` FROM `cy_tablo`").Select(r => r.Metin("tablo")).ToHashSet();
        var onbellek = new Dictionary<(string, string), string>();
        string Hucre(Kayit k, string alan)
        {
            var m = k.Metin(alan);
            if (m.Length == 0) return "";
            bool bagli = alan.EndsWith("_id", StringComparison.Ordinal) && tablolar.Contains(alan[..^3]) && k.Tam(alan) > 0;
            if (bagli || secimli.Contains(alan))
                return onbellek.TryGetValue((alan, m), out var a) ? a
                    : onbellek[(alan, m)] = bagli ? App.GorunumAdi(alan[..^3], k.Tam(alan)) : App.Goster(tablo, alan, k[alan]);
            m = m.ReplaceLineEndings(" ");
            return m.Length > 60 ? m[..57] + "…" : m;
        }

        bool yaz = App.Kimlik.Izin(tablo, "yaz");
        var sutunlar = kolonlar.Select(k => new TabloSutunu(k == "id" ? "#" : KayitFormu.Etiket(k), false, "Auto")).ToList();
        if (yaz) sutunlar.Add(new TabloSutunu("", false, "Auto"));
        var satirlar = new List<object?[]>();
        foreach (var k in kayitlar)
        {
            var hucreler = kolonlar.Select(a => (object?)Hucre(k, a)).ToList();
            long id = k.Id;
            if (yaz) hucreler.Add(Ui.Buton("Sil", "hayalet", "sil", () => Sil(tablo, id)));
            satirlar.Add(hucreler.ToArray());
        }
        var renk = App.Davranis.Renkler.GetValueOrDefault(tablo);
        var t = Ui.Tablo(sutunlar, satirlar, null, i => KayitFormu.Ac(App, tablo, kayitlar[i].Id, null), "Kayıt bulunamadı.", false,
            renk is null ? null : i => renk(kayitlar[i], App), true);
        return Ui.Dikey(8, Ui.GenisTablo(t, 0), kayitlar.Count == 500 ? Ui.Ipucu("Son 500 kayıt gösteriliyor.") : null);
    }

    void Sil(string tablo, long id)
    {
        if (!Ileti.Sor(App.GorunumAdi(tablo, id) + " kaydı silinsin mi?", "Kaydı sil", "Sil", "Vazgeç")) return;
        if (!KayitIslemleri.Dene(App, () => App.Sil(tablo, id))) return;
        App.Bildir("basari", "Kayıt silindi.");
        KayitIslemleri.Duyur(tablo, id);
    }

    /// <summary>Gösterilen liste bu tablonunsa ya da pano açıksa yeniden çizer (sayfalar kendini Yenile ile çizer).</summary>
    internal void Duyur(string tablo, long id)
    {
        if (duyuruda || !(panoda || gosterilenTablo == tablo)) return;
        duyuruda = true;
        try { yenidenCiz?.Invoke(); }
        finally { duyuruda = false; }
    }

    void Bildirim(string tur, string mesaj)
    {
        var (koyu, acik) = Ui.Fircalar(tur);
        durum.SetResourceReference(Border.BackgroundProperty, acik);
        durum.SetResourceReference(Border.BorderBrushProperty, koyu);
        durumYazi.Text = mesaj;
        durum.Visibility = Visibility.Visible;
        durumSaati.Stop();
        durumSaati.Start();
    }
}
