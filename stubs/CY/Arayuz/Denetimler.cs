// CY platformunun yerine geçen parça (stand-in): Ui'nin döndürdüğü küçük denetimler ve yardımcı türler.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Tablo sütunu: başlık, sağa yaslı mı, genişlik ("*", "2*", "Auto", piksel) ve en az genişlik.</summary>
public sealed record TabloSutunu(string Baslik, bool Sag = false, string Oran = "*", double MinGenislik = 0);

public sealed record SecimOgesi(string Deger, string Etiket)
{
    public override string ToString() => Etiket;
}

public enum AlanGenisligi { Yarim, Tam }

public static class RenkAraclari
{
    /// <summary>"#rrggbb" (ya da "#aarrggbb") → renk; çözülemezse gri.</summary>
    public static Color Coz(string hex)
    {
        try { return (Color)ColorConverter.ConvertFromString(hex.Trim()); }
        catch (FormatException) { return Colors.Gray; }
    }

    /// <summary>Rengi beyaza doğru açar (oran 0..1).</summary>
    internal static Color Ac(Color c, double oran) => Color.FromRgb(
        (byte)(c.R + (255 - c.R) * oran), (byte)(c.G + (255 - c.G) * oran), (byte)(c.B + (255 - c.B) * oran));
}

/// <summary>Aralıklı yığın: aralık, sonradan eklenen çocuklara da uygulanır; çocukların kenar boşluklarına dokunulmaz.</summary>
sealed class Yigin : StackPanel
{
    double aralik;

    internal static Yigin Kur(Orientation yon, double aralik, UIElement?[] ogeler)
    {
        var y = new Yigin { Orientation = yon, aralik = aralik };
        foreach (var o in ogeler) if (o != null) y.Children.Add(o);
        return y;
    }

    bool YatayMi => Orientation == Orientation.Horizontal;

    protected override Size MeasureOverride(Size sinir)
    {
        var cocukSiniri = YatayMi ? new Size(double.PositiveInfinity, sinir.Height) : new Size(sinir.Width, double.PositiveInfinity);
        double boy = 0, en = 0;
        int n = 0;
        foreach (UIElement c in InternalChildren)
        {
            c.Measure(cocukSiniri);
            if (c.Visibility == Visibility.Collapsed) continue;
            boy += (n++ > 0 ? aralik : 0) + (YatayMi ? c.DesiredSize.Width : c.DesiredSize.Height);
            en = Math.Max(en, YatayMi ? c.DesiredSize.Height : c.DesiredSize.Width);
        }
        return YatayMi ? new Size(boy, en) : new Size(en, boy);
    }

    protected override Size ArrangeOverride(Size alan)
    {
        double konum = 0;
        int n = 0;
        foreach (UIElement c in InternalChildren)
        {
            if (c.Visibility == Visibility.Collapsed) continue;
            if (n++ > 0) konum += aralik;
            var d = c.DesiredSize;
            c.Arrange(YatayMi ? new Rect(konum, 0, d.Width, alan.Height) : new Rect(0, konum, alan.Width, d.Height));
            konum += YatayMi ? d.Width : d.Height;
        }
        return alan;
    }
}

/// <summary>Etiketli giriş alanı: üstte etiket, altta giriş denetimi.</summary>
public abstract class AlanKutusu : StackPanel
{
    private protected AlanKutusu(string etiket, UIElement girdi)
    {
        var e = Ui.Yazi(etiket, true, 12);
        e.Margin = new Thickness(0, 0, 0, 3);
        Children.Add(e);
        Children.Add(girdi);
    }
}

public sealed class SecimAlani : AlanKutusu
{
    internal ComboBox Kutu { get; }
    internal SecimAlani(string etiket, ComboBox kutu) : base(etiket, kutu) => Kutu = kutu;

    /// <summary>Seçili öğenin değeri; boş seçenek ya da seçim yoksa null.</summary>
    public string? SeciliDeger => Kutu.SelectedItem is SecimOgesi { Deger.Length: > 0 } o ? o.Deger : null;
}

public sealed class MetinAlani : AlanKutusu
{
    readonly TextBox kutu;
    internal MetinAlani(string etiket, TextBox kutu) : base(etiket, kutu) => this.kutu = kutu;
    public string? Deger => kutu.Text;
}

public sealed class TarihAlani : AlanKutusu
{
    readonly DatePicker kutu;
    readonly DateTime? yedek;
    internal TarihAlani(string etiket, DatePicker kutu, DateTime? yedek) : base(etiket, kutu) { this.kutu = kutu; this.yedek = yedek; }
    /// <summary>Seçilen tarih; alan boş bırakılamıyorsa ve silindiyse ilk değer.</summary>
    public DateTime? Deger => kutu.SelectedDate ?? yedek;
}

public sealed class SayiAlani : AlanKutusu
{
    readonly TextBox kutu;
    readonly decimal min, max;
    internal SayiAlani(string etiket, TextBox kutu, decimal min, decimal max) : base(etiket, kutu) { this.kutu = kutu; this.min = min; this.max = max; }

    /// <summary>Girilen sayı (en az/en çok sınırına çekilmiş); sayı değilse null.</summary>
    public decimal? Deger =>
        decimal.TryParse(kutu.Text.Trim(), NumberStyles.Number, TurkishFormat.Kultur, out var d)
        || decimal.TryParse(kutu.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out d)
            ? Math.Clamp(d, min, max) : null;
}

/// <summary>Simge: adına karşılık gelen bir işaret (yoksa adın baş harfi), Renk fırçasıyla çizilir.</summary>
public sealed class Simge : FrameworkElement
{
    public static readonly DependencyProperty RenkProperty = DependencyProperty.Register(nameof(Renk), typeof(Brush), typeof(Simge),
        new FrameworkPropertyMetadata(Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender));

    static readonly Dictionary<string, string> Isaretler = new()
    {
        ["kalp"] = "♥", ["onay"] = "✓", ["kapat"] = "✕", ["ekle"] = "+", ["uyari"] = "⚠", ["saat"] = "◷", ["takvim"] = "▦",
        ["izgara"] = "▦", ["whatsapp"] = "✆", ["geri"] = "‹", ["ileri"] = "›", ["indir"] = "↓", ["liste"] = "≡", ["yenile"] = "↻",
        ["para"] = "₺", ["cuzdan"] = "₺", ["hesap"] = "∑", ["kullanici"] = "☺", ["kullanicilar"] = "☺", ["belge"] = "▤", ["sil"] = "✕",
    };

    string ad = "";
    double boyut = 14;

    public Brush Renk { get => (Brush)GetValue(RenkProperty); set => SetValue(RenkProperty, value); }
    public string Ad { get => ad; set { ad = value ?? ""; InvalidateVisual(); } }
    public double Boyut { get => boyut; set { boyut = value; InvalidateMeasure(); InvalidateVisual(); } }

    protected override Size MeasureOverride(Size sinir) => ad.Length == 0 ? new Size(0, boyut) : new Size(boyut, boyut);

    protected override void OnRender(DrawingContext dc)
    {
        var isaret = Isaretler.GetValueOrDefault(ad) ?? (ad.Length > 0 ? ad[..1].ToUpper(TurkishFormat.Kultur) : "");
        if (isaret.Length == 0) return;
        var yazi = new FormattedText(isaret, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI Symbol"),
            boyut * 0.85, Renk ?? Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        dc.DrawText(yazi, new Point((boyut - yazi.Width) / 2, (boyut - yazi.Height) / 2));
    }
}
