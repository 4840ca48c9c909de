// CY platformunun yerine geçen parça (stand-in): düz kayıt formu — alanlar, sektörün ayrıntı panelleri, belge düğmeleri.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

sealed class KayitFormu : Window
{
    readonly Uygulama app;
    readonly string tablo;
    readonly long id;
    readonly List<(string Ad, string Tur, Control Girdi, string Ilk)> alanlar = new();
    /// <summary>Kalem tablosu olan kayıtta (satışın paket satırları gibi) her satırın girdileri.</summary>
    readonly List<List<(string Ad, string Tur, TextBox Girdi)>>? kalemler;
    long? kaydedilen;

    /// <summary>Formu kipli açar (id 0 = yeni kayıt, onDeger'in özellikleri alanları doldurur); kaydedildiyse kaydın id'si.</summary>
    internal static long? Ac(Uygulama app, string tablo, long id, object? onDeger)
    {
        if (!app.Kimlik.Izin(tablo, id > 0 ? "oku" : "yaz")) { app.Bildir("uyari", "Bu işlem için yetkiniz yok."); return null; }
        KayitFormu f;
        try { f = new KayitFormu(app, tablo, id, onDeger); }
        catch (Exception e) { app.Bildir("hata", e.Message); return null; }
        f.ShowDialog();
        return f.kaydedilen;
    }

    /// <summary>Kolon adından etiket: "uye_id" → "Uye", "bitis_tarihi" → "Bitis tarihi".</summary>
    internal static string Etiket(string alan)
    {
        var s = (alan.EndsWith("_id", StringComparison.Ordinal) ? alan[..^3] : alan).Replace('_', ' ');
        return s.Length == 0 ? s : char.ToUpper(s[0], TurkishFormat.Kultur) + s[1..];
    }

    KayitFormu(Uygulama app, string tablo, long id, object? onDeger)
    {
        this.app = app;
        this.tablo = tablo;
        this.id = id;
        var kayit = id > 0 ? app.Bul(tablo, id) ?? throw new Hata("Kayıt bulunamadı: " + tablo + " #" + id) : null;
        var baslik = app.Db.DegerMetin("SELECT `baslik` FROM `cy_tablo` WHERE `tablo` = ?", tablo) ?? tablo;
        Title = baslik + " — " + (kayit is null ? "yeni kayıt" : app.GorunumAdi(tablo, id));
        Width = 760;
        Height = 720;
        ShowInTaskbar = false;
        Pencere.SahipAta(this);

        var on = new Kayit();
        foreach (var (ad, deger) in SayfaBaglami.Ozellikler(onDeger)) on[ad] = deger;
        var secenekler = app.Db.Satirlar("SELECT `alan`, `deger`, `etiket` FROM `cy_secim` WHERE `tablo` = ? ORDER BY `sira`", tablo)
            .GroupBy(r => r.Metin("alan"))
            .ToDictionary(g => g.Key, g => g.Select(r => new SecimOgesi(r.Metin("deger"), r.Metin("etiket"))).ToList());

        var izgara = new Grid();
        izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        izgara.ColumnDefinitions.Add(new ColumnDefinition());
        foreach (var k in app.Db.Satirlar("SELECT `name`, `type` FROM pragma_table_info(?)", tablo).ToList())
        {
            var ad = k.Metin("name");
            if (ad is "id" or "olusturma" or "olusturan_id") continue;
            var ilk = (kayit ?? on).Metin(ad);
            Control girdi;
            if (secenekler.TryGetValue(ad, out var ogeler))
            {
                var liste = ogeler.Prepend(new SecimOgesi("", "")).ToList();
                if (!liste.Any(o => o.Deger == ilk)) liste.Add(new SecimOgesi(ilk, ilk));
                girdi = new ComboBox { ItemsSource = liste, DisplayMemberPath = nameof(SecimOgesi.Etiket), SelectedItem = liste.First(o => o.Deger == ilk) };
            }
            else girdi = new TextBox { Text = ilk, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MaxHeight = 120, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

            int satir = izgara.RowDefinitions.Count;
            izgara.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var etiket = Ui.Dikey(0, Ui.Yazi(Etiket(ad), true, 12.5), BagliAd(ad, ilk) is { } bagli ? Ui.Yazi(bagli, true, 11) : null);
            Ui.Koy(izgara, etiket, satir, 0, 1, new Thickness(0, 4, 12, 4));
            Ui.Koy(izgara, girdi, satir, 1, 1, new Thickness(0, 2, 0, 2));
            alanlar.Add((ad, k.Metin("type").ToUpperInvariant(), girdi, ilk));
        }

        var govde = Ui.Dikey(16, Ui.Kart(izgara));
        if (app.DetayTablosu(tablo) is { } detay)
        {
            kalemler = new();
            var kolonlar = app.Db.Satirlar("SELECT `name`, `type` FROM pragma_table_info(?)", detay)
                .Where(k => k.Metin("name") is not ("id" or "olusturma" or "olusturan_id") && k.Metin("name") != tablo + "_id").ToList();
            var kalemIzgara = new Grid();
            foreach (var k in kolonlar)
            {
                kalemIzgara.ColumnDefinitions.Add(new ColumnDefinition());
                Ui.Koy(kalemIzgara, Ui.Yazi(Etiket(k.Metin("name")), true, 12), 0, kalemIzgara.ColumnDefinitions.Count - 1);
            }
            kalemIzgara.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            void SatirEkle(Kayit? satir)
            {
                kalemIzgara.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var girdiler = kolonlar.Select(k => (k.Metin("name"), k.Metin("type").ToUpperInvariant(), new TextBox { Text = satir?.Metin(k.Metin("name")) ?? "" })).ToList();
                for (int i = 0; i < girdiler.Count; i++) Ui.Koy(kalemIzgara, girdiler[i].Item3, kalemIzgara.RowDefinitions.Count - 1, i, 1, new Thickness(0, 2, 6, 2));
                kalemler.Add(girdiler);
            }
            foreach (var satir in kayit is null ? [] : app.Kalemler(tablo, id)) SatirEkle(satir);
            if (kalemler.Count == 0) SatirEkle(null);
            govde.Children.Add(Ui.Kart(Ui.Dikey(8, kalemIzgara, Ui.Buton("Satır ekle", "hayalet", "ekle", () => SatirEkle(null))), "Kalemler"));
        }
        if (kayit != null && app.Davranis.Detaylar.TryGetValue(tablo, out var detaylar))
            foreach (var d in detaylar) govde.Children.Add(Ui.Kart(AnaPencere.Guvenli(() => (UIElement)d(kayit, app))));

        var dugmeler = new WrapPanel();
        void Ekle(Button b)
        {
            b.Margin = new Thickness(0, 0, 8, 0);
            dugmeler.Children.Add(b);
        }
        if (app.Kimlik.Izin(tablo, "yaz")) Ekle(Ui.Buton("Kaydet", "ana", "onay", Kaydet));
        if (kayit != null)
            foreach (var (kod, belgeAdi) in BelgeUretici.Uygunlar(app, tablo, kayit)) Ekle(Ui.Buton(belgeAdi, "ikincil", "belge", () => BelgeAc(kod)));
        var kapat = Ui.Buton("Kapat", "hayalet", "kapat", Close);
        kapat.IsCancel = true;
        Ekle(kapat);

        var alt = new Border { Padding = new Thickness(16, 10, 16, 10), BorderThickness = new Thickness(0, 1, 0, 0), Child = dugmeler };
        alt.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        alt.SetResourceReference(Border.BackgroundProperty, "HeaderBrush");
        DockPanel.SetDock(alt, Dock.Bottom);
        var kaydir = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = new Border { Padding = new Thickness(20), Child = govde } };
        kaydir.SetResourceReference(Control.BackgroundProperty, "CardAltBrush");
        Content = new DockPanel { Children = { alt, kaydir } };
    }

    /// <summary>"x_id" kolonunun gösterdiği kaydın adı (x tablosu varsa).</summary>
    string? BagliAd(string alan, string deger)
    {
        if (!alan.EndsWith("_id", StringComparison.Ordinal) || !long.TryParse(deger, out var bagli) || bagli <= 0) return null;
        try { return app.GorunumAdi(alan[..^3], bagli); }
        catch (Hata) { return null; }
    }

    /// <summary>Değişen alanları (yeni kayıtta dolu alanları) kaydeder; hata olursa iletisini gösterir, form açık kalır.</summary>
    void Kaydet()
    {
        var degisen = new Kayit();
        foreach (var (ad, tur, girdi, ilk) in alanlar)
        {
            var metin = girdi is ComboBox c ? (c.SelectedItem as SecimOgesi)?.Deger ?? "" : ((TextBox)girdi).Text;
            if (id == 0 ? metin.Trim().Length > 0 : metin != ilk) degisen[ad] = Donustur(metin, tur);
        }
        var dt = kalemler?.Where(g => g.Any(x => x.Girdi.Text.Trim().Length > 0)).Select(g =>
        {
            var k = new Kayit();
            foreach (var (ad, tur, girdi) in g) k[ad] = Donustur(girdi.Text, tur);
            return k;
        }).ToArray();
        if (id > 0 && degisen.Count == 0 && dt is null) { Close(); return; }
        try { kaydedilen = app.Kaydet(tablo, degisen, id > 0 ? id : null, dt); }
        catch (Exception e) { Pencere.HataGoster(this, e.Message); return; }
        app.Bildir("basari", "Kaydedildi.");
        KayitIslemleri.Duyur(tablo, kaydedilen.Value);
        Close();
    }

    /// <summary>Metni kolon türüne göre çevirir: INTEGER → long, NUMERIC/REAL → decimal (virgüllüyse Türkçe), Türkçe tarih → yyyy-MM-dd, boş → null.</summary>
    static object? Donustur(string metin, string tur)
    {
        metin = metin.Trim();
        if (metin.Length == 0) return null;
        if (tur.Contains("INT") && long.TryParse(metin, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
        var kultur = metin.Contains(',') ? TurkishFormat.Kultur : CultureInfo.InvariantCulture;
        if ((tur.Contains("NUM") || tur.Contains("REAL") || tur.Contains("DEC")) && decimal.TryParse(metin, NumberStyles.Number, kultur, out var d)) return d;
        if (DateTime.TryParseExact(metin, ["dd.MM.yyyy", "d.M.yyyy"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var t)) return t.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        return metin;
    }

    void BelgeAc(string kod)
    {
        try
        {
            var kayit = app.Bul(tablo, id) ?? throw new Hata("Kayıt bulunamadı.");
            Ileti.Baglanti(BelgeUretici.Uret(app, kod, kayit, DisaAktar.Klasor()));
        }
        catch (Exception e) { Pencere.HataGoster(this, e.Message); }
    }
}
