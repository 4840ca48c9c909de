/*
 * Checks sector rules registered on the platform: virtual equipment counts on a room, instructors
 * seeing only their own record, VAT defaulting from settings, and choice values shown as labels.
 * Each test uses its own Studyo.
 */
using CY.Veri;
using Xunit;

namespace SeansKapi.Tests;

/// <summary>Sektörün platforma kaydettikleri: sanal alanlar, liste koşulu, varsayılan, seçim etiketi.</summary>
public class TemelTestler
{
    [Fact]
    public void SalonunAletSayilariAletDurumunuIzler()
    {
        using var s = new Studyo();
        var (salon, aletler) = s.Salon(3);
        // Marking the first of three units faulty makes the expected counts 2 working out of 3
        // total.
        s.Kaydet("alet", new Kayit { ["durum"] = "arizali" }, aletler[0]);
        var k = s.App.Bul("salon_alan", salon)!;
        Assert.Equal((2L, 3L), (k.Tam("calisir_alet"), k.Tam("toplam_alet")));
    }

    [Fact]
    public void EgitmenYalnizcaKendiKaydiniGorur()
    {
        using var s = new Studyo();
        // An unlinked instructor is created first, so the list check proves it gets filtered out.
        s.Egitmen();
        var kullanici = s.App.KullaniciOlustur("Zeynep", "zeynep@test.local", "Parola1", "egitmen");
        var kendi = s.Egitmen(new Kayit { ["kullanici_id"] = kullanici });
        Assert.True(s.App.Giris("zeynep@test.local", "Parola1"));
        Assert.Equal([kendi], s.App.Listele("egitmen", new Kosul()).Select(e => e.Id));
    }

    [Fact]
    public void YeniPaketKdvOraniniAyardanAlir()
    {
        using var s = new Studyo();
        s.App.AyarYaz("kdv_orani", "10");
        // kdv_orani is left out on purpose, so the value must come from the setting of 10.
        var p = s.Kaydet("paket", new Kayit { ["ad"] = "Deneme", ["tur"] = "seans_paketi", ["seans_adedi"] = 4, ["gecerlilik_gun"] = 30, ["fiyat"] = 2000 });
        Assert.Equal(10m, s.App.Bul("paket", p)!.Ondalik("kdv_orani"));
    }

    [Fact]
    public void SecimDegeriEtiketiyleGosterilir()
    {
        using var s = new Studyo();
        Assert.Equal("Arızalı", s.App.Goster("alet", "durum", "arizali"));
    }
}
