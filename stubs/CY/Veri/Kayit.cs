// CY platformunun yerine geçen parça (stand-in): kayıt, koşul ve hata türleri.
using System.Globalization;

namespace CY.Veri;

/// <summary>Bir tablo satırı: alan adı → değer.</summary>
public class Kayit : Dictionary<string, object?>
{
    public Kayit() : base(StringComparer.Ordinal) { }

    /// <summary>Olmayan alan null döner.</summary>
    public new object? this[string alan]
    {
        get => TryGetValue(alan, out var v) ? v : null;
        set => base[alan] = value;
    }

    public long Id => Tam("id");
    public long Tam(string alan) => TamVeyaNull(alan) ?? 0;
    public long? TamVeyaNull(string alan) => this[alan] switch
    {
        null => null,
        long l => l,
        int i => i,
        bool b => b ? 1 : 0,
        decimal m => (long)m,
        double d => (long)d,
        string s when long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l) => l,
        string s when decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var m) => (long)m,
        IConvertible c when c is not string => Convert.ToInt64(c, CultureInfo.InvariantCulture),
        _ => null,
    };
    public string Metin(string alan) => MetinVeyaNull(alan) ?? "";
    public string? MetinVeyaNull(string alan) => this[alan] switch
    {
        null => null,
        string s => s,
        decimal m => m.ToString(CultureInfo.InvariantCulture),
        double d => ((decimal)d).ToString(CultureInfo.InvariantCulture),
        bool b => b ? "1" : "0",
        DateTime t => t.TimeOfDay == TimeSpan.Zero ? t.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        var o => o.ToString(),
    };
    public decimal Ondalik(string alan) => this[alan] switch
    {
        null => 0m,
        decimal m => m,
        double d => (decimal)d,
        bool b => b ? 1m : 0m,
        string s => decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var m) ? m : 0m,
        IConvertible c => Convert.ToDecimal(c, CultureInfo.InvariantCulture),
        _ => 0m,
    };
    /// <summary>Boş, null ya da sıfır.</summary>
    public bool Bos(string alan) => this[alan] switch
    {
        null => true,
        string s => string.IsNullOrWhiteSpace(s) || s == "0",
        bool b => !b,
        IConvertible c => Convert.ToDecimal(c, CultureInfo.InvariantCulture) == 0m,
        _ => false,
    };
    public bool Bool(string alan) => !Bos(alan);
    public Kayit Kopya() { var k = new Kayit(); foreach (var kv in this) k[kv.Key] = kv.Value; return k; }
}

/// <summary>Listeleme koşulu: "alan" ya da "alan op" → değer (dizi = IN, null = IS NULL).</summary>
public class Kosul : Dictionary<string, object?>
{
    public Kosul() : base(StringComparer.Ordinal) { }
}

/// <summary>Kuralın reddi; mesajı kullanıcıya gösterilir.</summary>
public class Hata : Exception
{
    public Hata(string mesaj) : base(mesaj) { }
}

/// <summary>Zorunlu alan eksik ya da benzersiz/yabancı anahtar kuralı bozuk.</summary>
public class DogrulamaHatasi : Hata
{
    public DogrulamaHatasi(string mesaj) : base(mesaj) { }
}

/// <summary>Kaydet seçenekleri; sessiz kayıt işlem günlüğüne yazılmaz.</summary>
public sealed class KaydetSecenek
{
    public bool Sessiz { get; init; }
    public static KaydetSecenek SessizSecenek { get; } = new() { Sessiz = true };
}
