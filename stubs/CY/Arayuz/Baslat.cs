// CY platformunun yerine geçen parça (stand-in): programın başlangıcı — veritabanı, testler, ekran görüntüleri, ilk kurulum, giriş, ana pencere.
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CY.Veri;

namespace CY.Arayuz;

public static class Baslat
{
    /// <summary>Argümanlar: "*.db" veritabanı dosyası (yoksa %AppData%/AsciiAd/AsciiAd.db); "--test" yerleşik testleri çalıştırır;
    /// "--ekran klasör" sektörün ekran senaryolarını PNG olarak yazar; hiçbiri yoksa pencereler açılır.</summary>
    public static int Calistir(ArayuzSektoru sektorAna, string[] arguman)
    {
        if (arguman.Contains("--test")) return Kurulum.TestleriCalistir(sektorAna, Console.Out);
        var marka = sektorAna.Marka;
        var yol = arguman.FirstOrDefault(a => a.EndsWith(".db", StringComparison.OrdinalIgnoreCase))
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), marka.AsciiAd, marka.AsciiAd + ".db");
        yol = Path.GetFullPath(yol);
        Directory.CreateDirectory(Path.GetDirectoryName(yol)!);
        using var app = Uygulama.Ac(yol, sektorAna);
        return Masaustu.Calistir(app, sektorAna, arguman);
    }
}

/// <summary>Başlangıcın WPF kısmı; ayrı sınıfta, böylece "--test" yolu (Linux'ta da) WPF derlemelerini yüklemez.</summary>
static class Masaustu
{
    internal static int Calistir(Uygulama app, ArayuzSektoru sektorAna, string[] arguman)
    {
        var wpf = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        Kaynaklar(wpf.Resources, sektorAna.Marka.Renk);
        wpf.DispatcherUnhandledException += (_, e) =>
        {
            e.Handled = true;
            Pencere.HataGoster(null, e.Exception.Message);
        };

        int ekran = Array.IndexOf(arguman, "--ekran");
        if (ekran >= 0) return EkranlariYaz(app, sektorAna, ekran + 1 < arguman.Length ? arguman[ekran + 1] : "ekranlar");

        if (app.IlkAcilis ? !IlkKurulumPenceresi(app, sektorAna) : !GirisPenceresi(app, sektorAna)) return 0;
        var ana = new AnaPencere(app, sektorAna);
        wpf.ShutdownMode = ShutdownMode.OnMainWindowClose;
        wpf.MainWindow = ana;
        return wpf.Run(ana);
    }

    /// <summary>Sayfaların adla aradığı fırçalar; vurgu rengi markadan.</summary>
    static void Kaynaklar(ResourceDictionary r, string renk)
    {
        void F(string ad, Color c)
        {
            var b = new SolidColorBrush(c);
            b.Freeze();
            r[ad] = b;
        }
        var vurgu = RenkAraclari.Coz(renk);
        F("AccentBrush", vurgu);
        F("AccentLightBrush", RenkAraclari.Ac(vurgu, 0.88));
        foreach (var (ad, hex) in new[]
        {
            ("CardBrush", "#FFFFFF"), ("CardAltBrush", "#F5F5F6"), ("HeaderBrush", "#EEEFF1"), ("LineBrush", "#DADDE1"),
            ("DangerBrush", "#C62828"), ("DangerLightBrush", "#FDE7E7"), ("InfoBrush", "#1E63C9"), ("InfoLightBrush", "#E3EEFC"),
            ("OkBrush", "#2E7D32"), ("OkLightBrush", "#E3F4E4"), ("WarnBrush", "#C77700"), ("WarnLightBrush", "#FFF3D6"),
        })
            F(ad, RenkAraclari.Coz(hex));
    }

    /// <summary>Ekran senaryolarını (hedef "s:sayfa") 1280×800 PNG olarak klasöre yazar. Yalnızca yeni veritabanında: önce demo ile kurulur.</summary>
    static int EkranlariYaz(Uygulama app, ArayuzSektoru sektor, string klasor)
    {
        Directory.CreateDirectory(klasor);
        if (!app.IlkAcilis)
        {
            Console.Error.WriteLine("--ekran yeni bir veritabanı dosyası ister (demo verisiyle kurulur).");
            return 1;
        }
        app.Db.Islem(() => Kurulum.IlkKurulum(app, sektor.DemoFirmaAdi, "Ekran Yöneticisi", "ekran@" + sektor.Marka.AsciiAd.ToLowerInvariant() + ".local",
            Convert.ToHexString(RandomNumberGenerator.GetBytes(12)), true));

        int hatali = 0;
        foreach (var s in sektor.EkranSenaryolari(app).ToList())
        {
            if (!s.Hedef.StartsWith("s:", StringComparison.Ordinal) || !app.Davranis.Sayfalar.TryGetValue(s.Hedef[2..], out var sayfa)) continue;
            try
            {
                var gorunum = AnaPencere.Sahne(sayfa(app, new SayfaBaglami(s.Arguman)), AnaPencere.Baslik(s.Hedef[2..]));
                PngYaz(gorunum, Path.Combine(klasor, s.Kod + ".png"));
                Console.WriteLine(s.Kod + ".png");
            }
            catch (Exception e)
            {
                hatali++;
                Console.Error.WriteLine(s.Kod + ": " + e.Message);
            }
        }
        return hatali == 0 ? 0 : 1;
    }

    static void PngYaz(UIElement icerik, string dosya)
    {
        const int En = 1280, Boy = 800;
        var kok = new Border { Width = En, Height = Boy, Child = icerik };
        kok.SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
        kok.Measure(new Size(En, Boy));
        kok.Arrange(new Rect(0, 0, En, Boy));
        kok.UpdateLayout();
        var resim = new RenderTargetBitmap(En, Boy, 96, 96, PixelFormats.Pbgra32);
        resim.Render(kok);
        var png = new PngBitmapEncoder();
        png.Frames.Add(BitmapFrame.Create(resim));
        using var f = File.Create(dosya);
        png.Save(f);
    }

    /// <summary>İlk açılış: stüdyo adı ve yönetici; "Demo verisiyle kur" sektörün demosunu da yükler. Kurulduysa true.</summary>
    static bool IlkKurulumPenceresi(Uygulama app, ArayuzSektoru sektor)
    {
        var w = Pencere.Yeni(sektor.Marka.Ad + " — ilk kurulum", 460);
        TextBox firma = new() { ToolTip = sektor.FirmaOrnegi }, ad = new(), eposta = new();
        var parola = new PasswordBox();
        bool tamam = false;
        void Kur(bool demo)
        {
            if (demo && firma.Text.Trim().Length == 0) firma.Text = sektor.DemoFirmaAdi;
            w.Cursor = Cursors.Wait;
            try
            {
                app.Db.Islem(() => Kurulum.IlkKurulum(app, firma.Text.Trim(), ad.Text.Trim(), eposta.Text.Trim(), parola.Password, demo));
                tamam = true;
                w.Close();
            }
            catch (Exception e) { Pencere.HataGoster(w, e.Message); }
            finally { w.Cursor = null; }
        }
        w.Content = Pencere.Govde(
            Ui.Yazi(sektor.Marka.Ad + " — hoş geldiniz", false, 18, true),
            Ui.Ipucu("İlk açılış: işletmenizin adını ve yönetici hesabını girin."),
            Pencere.Satir(sektor.FirmaEtiketi, firma), Ui.Ipucu("Örnek: " + sektor.FirmaOrnegi),
            Pencere.Satir("Yönetici adı soyadı", ad), Pencere.Satir("E-posta", eposta), Pencere.Satir("Parola (en az 6 karakter)", parola),
            Ui.Yatay(8, Ui.Buton("Kur", "ana", "onay", () => Kur(false)), Ui.Buton("Demo verisiyle kur", "ikincil", "", () => Kur(true))));
        w.Loaded += (_, _) => firma.Focus();
        w.ShowDialog();
        return tamam;
    }

    /// <summary>Giriş: marka, slogan, giriş maddeleri, e-posta ve parola. Oturum açıldıysa true.</summary>
    static bool GirisPenceresi(Uygulama app, ArayuzSektoru sektor)
    {
        var m = sektor.Marka;
        var w = Pencere.Yeni(m.Ad + " — giriş", 460);
        var eposta = new TextBox();
        var parola = new PasswordBox();
        bool tamam = false;
        var giris = Ui.Buton("Giriş yap", "ana", "ileri", () =>
        {
            if (app.Giris(eposta.Text, parola.Password)) { tamam = true; w.Close(); }
            else Pencere.HataGoster(w, "E-posta ya da parola yanlış.");
        });
        giris.IsDefault = true;
        giris.HorizontalAlignment = HorizontalAlignment.Left;
        var ad = Ui.Yazi(m.Ad, false, 26, true);
        ad.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
        var maddeler = Ui.Dikey(4, m.GirisMaddeleri.Select(x => (UIElement?)Ui.Yazi("• " + x[(x.IndexOf('|') + 1)..], true, 12.5, false, true)).ToArray());
        w.Content = Pencere.Govde(ad, Ui.Yazi(m.Slogan, true, 13, false, true), maddeler,
            Ui.Yazi(sektor.GirisBasligi, false, 15, true), Pencere.Satir("E-posta", eposta), Pencere.Satir("Parola", parola), giris);
        w.Loaded += (_, _) => eposta.Focus();
        w.ShowDialog();
        return tamam;
    }
}
