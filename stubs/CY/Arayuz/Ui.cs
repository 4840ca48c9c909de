// CY platformunun yerine geçen parça (stand-in): sayfaların kullandığı WPF öğe fabrikaları (Ui).
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Düz WPF öğeleri; renkler kaynaklardan adla (AccentBrush, LineBrush…) alınır.</summary>
public static class Ui
{
    /// <summary>Renk adı (ya da bildirim türü) → (koyu, açık) fırça anahtarı.</summary>
    internal static (string Koyu, string Acik) Fircalar(string? renk) => renk switch
    {
        "kirmizi" or "hata" => ("DangerBrush", "DangerLightBrush"),
        "yesil" or "basari" => ("OkBrush", "OkLightBrush"),
        "turuncu" or "sari" or "uyari" => ("WarnBrush", "WarnLightBrush"),
        "mavi" or "bilgi" => ("InfoBrush", "InfoLightBrush"),
        "gri" => ("LineBrush", "CardAltBrush"),
        _ => ("AccentBrush", "AccentLightBrush"),
    };

    static Border Kutu(UIElement? icerik, string zemin, string cerceve, Thickness bosluk)
    {
        var b = new Border { Child = icerik, Padding = bosluk, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6) };
        b.SetResourceReference(Border.BackgroundProperty, zemin);
        b.SetResourceReference(Border.BorderBrushProperty, cerceve);
        return b;
    }

    /// <summary>Öğeyi bir hücre kutusuna sarıp ızgaraya yerleştirir.</summary>
    internal static Border Koy(Grid g, UIElement? e, int satir, int sutun, int yayilim = 1, Thickness? bosluk = null)
    {
        var b = new Border { Child = e, Padding = bosluk ?? new Thickness(0) };
        Grid.SetRow(b, satir);
        Grid.SetColumn(b, sutun);
        Grid.SetColumnSpan(b, Math.Max(1, yayilim));
        g.Children.Add(b);
        return b;
    }

    internal static UIElement Hucre(object? v) => v switch
    {
        UIElement e => e,
        null => new TextBlock(),
        string s => Yazi(s),
        _ => Yazi(Convert.ToString(v, CultureInfo.CurrentCulture) ?? ""),
    };

    // ---------------- düğmeler ve yazılar ----------------
    public static Button Buton(string etiket, string stil, string simge, Action tikla, string? ipucu = null)
    {
        var b = new Button { Padding = new Thickness(10, 4, 10, 4), ToolTip = ipucu };
        var s = new Simge { Ad = simge, Boyut = 13, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        s.SetBinding(Simge.RenkProperty, new System.Windows.Data.Binding(nameof(Button.Foreground)) { Source = b });
        b.Content = new StackPanel { Orientation = Orientation.Horizontal, Children = { s, new TextBlock { Text = etiket, VerticalAlignment = VerticalAlignment.Center } } };
        switch (stil)
        {
            case "ana": b.SetResourceReference(Control.BackgroundProperty, "AccentBrush"); b.Foreground = Brushes.White; break;
            case "tehlike": b.SetResourceReference(Control.BackgroundProperty, "DangerBrush"); b.Foreground = Brushes.White; break;
            case "hayalet": b.Background = Brushes.Transparent; b.BorderThickness = new Thickness(0); break;
        }
        b.Click += (_, _) => tikla();
        return b;
    }

    public static Button SimgeButon(string simge, string ipucu, Action tikla)
    {
        var s = new Simge { Ad = simge, Boyut = 15 };
        s.SetResourceReference(Simge.RenkProperty, "AccentBrush");
        var b = new Button { Content = s, ToolTip = ipucu, Padding = new Thickness(4), Background = Brushes.Transparent, BorderThickness = new Thickness(0) };
        b.Click += (_, _) => tikla();
        return b;
    }

    public static TextBlock Yazi(string metin, bool soluk = false, double boyut = 13, bool kalin = false, bool wrap = false) => new()
    {
        Text = metin,
        FontSize = boyut,
        Opacity = soluk ? 0.62 : 1,
        FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal,
        TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
        TextTrimming = wrap ? TextTrimming.None : TextTrimming.CharacterEllipsis,
        VerticalAlignment = VerticalAlignment.Center,
    };

    /// <summary>Parçalar: metin, (metin, kalın) ikilisi ya da öğe.</summary>
    public static TextBlock ZenginYazi(params object[] parcalar)
    {
        var t = new TextBlock { FontSize = 13, TextWrapping = TextWrapping.Wrap };
        foreach (var p in parcalar)
        {
            if (p is ValueTuple<string, bool> v) t.Inlines.Add(new Run(v.Item1) { FontWeight = v.Item2 ? FontWeights.SemiBold : FontWeights.Normal });
            else if (p is UIElement e) t.Inlines.Add(new InlineUIContainer(e));
            else t.Inlines.Add(new Run(Convert.ToString(p, CultureInfo.CurrentCulture)));
        }
        return t;
    }

    public static TextBlock Kalin(string metin) => Yazi(metin, kalin: true);

    public static StackPanel IkiSatir(string ust, string alt) => Dikey(1, Yazi(ust), Yazi(alt, true, 11.5));

    public static TextBlock Baglanti(string metin, Action tikla)
    {
        var h = new Hyperlink(new Run(metin));
        h.SetResourceReference(TextElement.ForegroundProperty, "AccentBrush");
        h.Click += (_, e) => { e.Handled = true; tikla(); };
        return new TextBlock(h) { VerticalAlignment = VerticalAlignment.Center };
    }

    public static Border Rozet(string metin, string renk, bool compact = false)
    {
        var (koyu, acik) = Fircalar(renk);
        var b = Kutu(Yazi(metin, false, compact ? 11 : 12), acik, koyu, compact ? new Thickness(5, 0, 5, 0) : new Thickness(8, 2, 8, 2));
        b.CornerRadius = new CornerRadius(8);
        b.HorizontalAlignment = HorizontalAlignment.Left;
        b.VerticalAlignment = VerticalAlignment.Center;
        return b;
    }

    /// <summary>Seçim değerinin etiketi, değerin anlamına göre renkli rozet.</summary>
    public static Border SecimRozeti(Uygulama app, string tablo, string alan, object? deger)
    {
        var d = Convert.ToString(deger, CultureInfo.InvariantCulture) ?? "";
        var renk = d switch
        {
            "iptal" or "gelmedi" or "yandi" or "gecikti" or "arizali" or "ders_iptal" or "gec_iptal" => "kirmizi",
            "aktif" or "katildi" or "yapildi" or "odendi" or "onaylandi" or "kullanildi" or "tamamlandi" => "yesil",
            "bekleme" or "beklemede" or "taslak" or "planlandi" or "kismi" or "donduruldu" or "bakimda" => "sari",
            "" => "gri",
            _ => "mavi",
        };
        return Rozet(app.Goster(tablo, alan, deger), renk, true);
    }

    public static Border Istatistik(string baslik, string deger, string simge, string renk, string? alt = null)
    {
        var s = new Simge { Ad = simge, Boyut = 20, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 2, 10, 0) };
        s.SetResourceReference(Simge.RenkProperty, Fircalar(renk).Koyu);
        DockPanel.SetDock(s, Dock.Left);
        var ic = new DockPanel { Children = { s, Dikey(2, Yazi(baslik, true, 12), Yazi(deger, false, 20, true), alt is null ? null : Yazi(alt, true, 11.5, false, true)) } };
        return Kutu(ic, "CardBrush", "LineBrush", new Thickness(14, 10, 14, 10));
    }

    public static Border Uyari(string metin, string tur = "uyari")
    {
        var (koyu, acik) = Fircalar(tur);
        return Kutu(Yazi(metin, wrap: true), acik, koyu, new Thickness(12, 8, 12, 8));
    }

    public static TextBlock Ipucu(string metin) => Yazi(metin, true, 12, false, true);

    public static StackPanel Bos(string metin, string simge)
    {
        var s = new Simge { Ad = simge, Boyut = 32, HorizontalAlignment = HorizontalAlignment.Center };
        s.SetResourceReference(Simge.RenkProperty, "LineBrush");
        var y = Yazi(metin, true, 13, false, true);
        y.TextAlignment = TextAlignment.Center;
        var d = Dikey(8, s, y);
        d.Margin = new Thickness(24);
        return d;
    }

    public static StackPanel Bolum(string baslik, UIElement icerik)
    {
        var d = Dikey(8, Yazi(baslik, false, 14, true), icerik);
        d.Margin = new Thickness(0, 8, 0, 0);
        return d;
    }

    public static Border Kart(UIElement icerik, string? baslik = null, UIElement? aksiyon = null, string? aciklama = null)
    {
        var govde = new DockPanel();
        if (baslik != null || aksiyon != null)
        {
            var ust = new DockPanel { Margin = new Thickness(0, 0, 0, 10) };
            if (aksiyon != null) { DockPanel.SetDock(aksiyon, Dock.Right); ust.Children.Add(aksiyon); }
            ust.Children.Add(Dikey(2, baslik is null ? null : Yazi(baslik, false, 14, true), aciklama is null ? null : Yazi(aciklama, true, 12, false, true)));
            DockPanel.SetDock(ust, Dock.Top);
            govde.Children.Add(ust);
        }
        govde.Children.Add(icerik);
        return Kutu(govde, "CardBrush", "LineBrush", new Thickness(14));
    }

    // ---------------- yerleşim ----------------
    /// <summary>Alt alta dizer; boş öğeler atlanır, sonradan eklenenler de aralıklı durur.</summary>
    public static StackPanel Dikey(double aralik, params UIElement?[] ogeler) => Yigin.Kur(Orientation.Vertical, aralik, ogeler);

    public static StackPanel Yatay(double aralik, params UIElement?[] ogeler) => Yigin.Kur(Orientation.Horizontal, aralik, ogeler);

    public static StackPanel Yatay(params UIElement?[] ogeler) => Yatay(8, ogeler);

    public static UniformGrid Izgara(UIElement[] ogeler, int sutun, double yatayAralik = 10, double dikeyAralik = 10)
    {
        var g = new UniformGrid { Columns = Math.Max(1, sutun) };
        foreach (var o in ogeler) g.Children.Add(new Border { Child = o, Margin = new Thickness(0, 0, yatayAralik, dikeyAralik) });
        return g;
    }

    /// <summary>Genişliğe göre sütun sayısını seçer ve satırları dengeler (4 öğe 3 sütuna sığmazsa 2×2).</summary>
    public static UniformGrid DengeliIzgara(UIElement[] ogeler, int sutun = 4, double aralik = 16, double minGenislik = 200)
    {
        int enCok = Math.Max(1, Math.Min(sutun, ogeler.Length));
        var g = Izgara(ogeler, enCok, aralik, aralik);
        g.SizeChanged += (_, e) =>
        {
            int s = Math.Clamp((int)((e.NewSize.Width + aralik) / (minGenislik + aralik)), 1, enCok);
            int satir = (ogeler.Length + s - 1) / s;
            g.Columns = Math.Max(1, (ogeler.Length + satir - 1) / Math.Max(1, satir));
        };
        return g;
    }

    public static Grid TanimListesi((string, object)[] satirlar)
    {
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.ColumnDefinitions.Add(new ColumnDefinition());
        for (int i = 0; i < satirlar.Length; i++)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Koy(g, Yazi(satirlar[i].Item1, true, 12.5), i, 0, 1, new Thickness(0, 3, 16, 3));
            Koy(g, satirlar[i].Item2 is string s ? Yazi(s, wrap: true) : Hucre(satirlar[i].Item2), i, 1, 1, new Thickness(0, 3, 0, 3));
        }
        return g;
    }

    /// <summary>Yatay kaydırılan sarmal; fare tekerleği sayfanın dikey kaydırmasına bırakılır.</summary>
    public static ScrollViewer GenisTablo(UIElement icerik, double minGenislik)
    {
        var sv = new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = new Border { MinWidth = minGenislik, Child = icerik },
        };
        sv.PreviewMouseWheel += (_, e) =>
        {
            if (VisualTreeHelper.GetParent(sv) is not UIElement ust) return;
            e.Handled = true;
            ust.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = UIElement.MouseWheelEvent, Source = sv });
        };
        return sv;
    }

    /// <summary>Alanları iki sütunlu ızgaraya dizer: yarım alan bir sütun, tam alan bir satır kaplar.</summary>
    public static Grid Form(params (FrameworkElement alan, AlanGenisligi genislik)[] alanlar)
    {
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition());
        g.ColumnDefinitions.Add(new ColumnDefinition());
        int satir = -1, sutun = 2;
        foreach (var (alan, genislik) in alanlar)
        {
            int yer = genislik == AlanGenisligi.Tam ? 2 : 1;
            if (sutun + yer > 2) { g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); satir++; sutun = 0; }
            Koy(g, alan, satir, sutun, yer, new Thickness(0, 0, 12, 8));
            sutun += yer;
        }
        return g;
    }

    // ---------------- tablo ----------------
    /// <summary>Hücreleri metin ya da öğe olan ızgara tablo. satirAc satıra tıklanınca özgün sıra numarasıyla çağrılır;
    /// satirRengi "kirmizi/sari/gri/yesil/mavi" döndürürse satır zemini boyanır; varsayilanSirala başlığa tıklayınca sıralar.</summary>
    public static UIElement Tablo(IEnumerable<TabloSutunu> sutunlar, IEnumerable<object?[]> satirlar, IEnumerable<object?>? dipnot = null,
        Action<int>? satirAc = null, string? bos = null, bool yalin = false, Func<int, string?>? satirRengi = null, bool varsayilanSirala = false)
    {
        var s = sutunlar.ToList();
        var r = satirlar.ToList();
        int n = Math.Max(1, s.Count);
        var g = new Grid();
        foreach (var c in s) g.ColumnDefinitions.Add(new ColumnDefinition { Width = Genislik(c.Oran), MinWidth = c.MinGenislik });
        var hucreBosluk = new Thickness(8, 6, 8, 6);

        Border Zemin(int satir, bool ust = false)
        {
            var z = Koy(g, null, satir, 0, n);
            z.BorderThickness = ust ? new Thickness(0, 1, 0, 0) : new Thickness(0, 0, 0, 1);
            z.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
            return z;
        }
        void Hizala(UIElement e, TabloSutunu c) { if (c.Sag && e is FrameworkElement fe) fe.HorizontalAlignment = HorizontalAlignment.Right; }

        g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        var baslik = Zemin(0);
        if (!yalin) baslik.SetResourceReference(Border.BackgroundProperty, "HeaderBrush");
        var sirali = new List<(Border Zemin, Border[] Hucreler)>();
        int? sonSutun = null;
        bool ters = false;
        for (int j = 0; j < s.Count; j++)
        {
            var y = Yazi(s[j].Baslik, true, 12, true);
            Hizala(y, s[j]);
            var h = Koy(g, y, 0, j, 1, hucreBosluk);
            if (!varsayilanSirala) continue;
            int jj = j;
            h.Background = Brushes.Transparent;
            h.Cursor = Cursors.Hand;
            h.MouseLeftButtonUp += (_, _) =>
            {
                ters = sonSutun == jj && !ters;
                sonSutun = jj;
                var anahtar = r.Select(x => SiraAnahtari(jj < x.Length ? x[jj] : null)).ToList();
                var sira = Enumerable.Range(0, r.Count).OrderBy(i => anahtar[i], Comparer<(int, decimal, string)>.Default).ToList();
                if (ters) sira.Reverse();
                for (int k = 0; k < sira.Count; k++)
                {
                    var (z, hs) = sirali[sira[k]];
                    Grid.SetRow(z, k + 1);
                    foreach (var hh in hs) Grid.SetRow(hh, k + 1);
                }
            };
        }

        for (int i = 0; i < r.Count; i++)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var z = Zemin(i + 1);
            z.Background = Brushes.Transparent;
            string? renk = null;
            try { renk = satirRengi?.Invoke(i); } catch (Exception) { }
            if (renk != null) z.SetResourceReference(Border.BackgroundProperty, Fircalar(renk).Acik);
            var hucreler = new Border[s.Count];
            for (int j = 0; j < s.Count; j++)
            {
                var e = Hucre(j < r[i].Length ? r[i][j] : null);
                Hizala(e, s[j]);
                hucreler[j] = Koy(g, e, i + 1, j, 1, hucreBosluk);
            }
            if (satirAc != null)
            {
                int ii = i;
                foreach (var b in hucreler.Append(z))
                {
                    b.Cursor = Cursors.Hand;
                    b.MouseLeftButtonUp += (_, _) => satirAc(ii);
                }
            }
            sirali.Add((z, hucreler));
        }

        int alt = r.Count + 1;
        if (r.Count == 0)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Koy(g, Yazi(bos ?? "Kayıt bulunamadı.", true, 12.5, false, true), alt++, 0, n, new Thickness(8, 10, 8, 10));
        }
        if (dipnot != null)
        {
            var d = dipnot.ToList();
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Zemin(alt, true).SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
            for (int j = 0; j < Math.Min(d.Count, s.Count); j++)
            {
                var e = Hucre(d[j]);
                Hizala(e, s[j]);
                Koy(g, e, alt, j, 1, hucreBosluk);
            }
        }
        return g;
    }

    static GridLength Genislik(string oran)
    {
        oran = (oran ?? "*").Trim();
        if (oran.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
        if (oran.EndsWith('*'))
            return new GridLength(oran.Length == 1 ? 1 : double.Parse(oran[..^1], CultureInfo.InvariantCulture), GridUnitType.Star);
        return double.TryParse(oran, NumberStyles.Float, CultureInfo.InvariantCulture, out var px) ? new GridLength(px) : new GridLength(1, GridUnitType.Star);
    }

    /// <summary>Sıralama anahtarı: tarih (gg.aa.yyyy), sayı (₺, %, binlik ayırıcı), yoksa metin.</summary>
    static (int, decimal, string) SiraAnahtari(object? hucre)
    {
        var m = (GorunenMetin(hucre) ?? "").Trim();
        if (DateTime.TryParseExact(m, new[] { "dd.MM.yyyy", "dd.MM.yyyy HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t))
            return (0, t.Ticks, "");
        var sayi = m.Replace("₺", "").Replace("%", "").Trim();
        if (sayi.Length > 0 && decimal.TryParse(sayi, NumberStyles.Number, TurkishFormat.Kultur, out var d)) return (1, d, "");
        return (2, 0, m.ToLower(TurkishFormat.Kultur));
    }

    static string? GorunenMetin(object? o) => o switch
    {
        null => null,
        string s => s,
        TextBlock t => t.Text,
        Border b => GorunenMetin(b.Child),
        Panel p => p.Children.Count > 0 ? GorunenMetin(p.Children[0]) : null,
        ContentControl c => GorunenMetin(c.Content),
        UIElement => null,
        _ => Convert.ToString(o, CultureInfo.CurrentCulture),
    };

    // ---------------- alanlar ----------------
    public static SecimAlani Secim(string etiket, IEnumerable<SecimOgesi> ogeler, string? secili, string? bosSecenek = null)
    {
        var liste = ogeler.ToList();
        if (bosSecenek != null) liste.Insert(0, new SecimOgesi("", bosSecenek));
        var kutu = new ComboBox { ItemsSource = liste, DisplayMemberPath = nameof(SecimOgesi.Etiket) };
        kutu.SelectedItem = liste.FirstOrDefault(o => o.Deger == (secili ?? ""));
        return new SecimAlani(etiket, kutu);
    }

    public static SecimAlani AramaliSecim(string etiket, IEnumerable<SecimOgesi> ogeler, string? secili, string? ipucu)
    {
        var a = Secim(etiket, ogeler, secili);
        a.Kutu.IsEditable = true;
        a.Kutu.IsTextSearchEnabled = true;
        a.Kutu.StaysOpenOnEdit = true;
        a.Kutu.ToolTip = ipucu;
        TextSearch.SetTextPath(a.Kutu, nameof(SecimOgesi.Etiket));
        return a;
    }

    public static MetinAlani Metin(string etiket, string deger) => new(etiket, new TextBox { Text = deger });

    public static TarihAlani Tarih(string etiket, DateTime? deger, bool bosOlabilir = true) =>
        new(etiket, new DatePicker { SelectedDate = deger }, bosOlabilir ? null : deger);

    public static SayiAlani Sayi(string etiket, decimal deger, decimal min = decimal.MinValue, decimal max = decimal.MaxValue) =>
        new(etiket, new TextBox { Text = deger.ToString(TurkishFormat.Kultur) }, min, max);
}
