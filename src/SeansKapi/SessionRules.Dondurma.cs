/*
 * Checks package freezes and body measurements before they are saved, and applies their effects
 * after saving. DondurmaOnce validates the package state, the dates, the minimum length and, for
 * approved freezes that count toward the limit, the package's freeze allowance. DondurmaSonra
 * cancels bookings inside an approved freeze and recomputes the membership through UyelikYenile.
 * OlcumOnce requires the member's explicit consent and derives BMI and waist-to-hip ratio.
 * OlcumSonra flags the member when a health note is present.
 */
using CY.Veri;

namespace SeansKapi;

// Paket dondurma ve vücut ölçümü kuralları.
public static partial class SessionRules
{
    /// <summary>Gün sayısı, en kısa süre ve paketin dondurma hakkı (gün / kez); limit dışı olan hakka sayılmaz.</summary>
    public static void DondurmaOnce(Kayit x, Kayit? eski, Uygulama app)
    {
        var u = app.Bul("uyelik", x.Tam("uyelik_id")) ?? throw new Hata("Dondurulacak paket bulunamadı.");
        string bas = Gun(x["baslangic_tarihi"]), bit = Gun(x["bitis_tarihi"]), d = u.Metin("durum");
        // bitmiş pakete yalnızca süresi içinde başlamış (geçmiş) dondurma işlenebilir (demo: geçmiş seyahat dondurması)
        if (eski is null && (d == "iptal" || d == "bitti" && string.CompareOrdinal(bas, Gun(u["bitis_tarihi"])) > 0))
            throw new Hata("Yalnızca açık paket dondurulabilir; iptal edilmiş ya da bitmiş pakete dondurma eklenemez.");
        // This check runs on edits too. A missing date, or an end date that sorts before the start
        // date, is rejected.
        if (bas.Length == 0 || bit.Length == 0 || string.CompareOrdinal(bit, bas) < 0)
            throw new Hata("Dondurmanın başlangıç ve bitiş tarihi gerekli; bitiş başlangıçtan önce olamaz.");
        // The day count is GunArasi plus one, so both end days count. min_dondurma_gun defaults to
        // 7.
        int gun = GunArasi(bas, bit) + 1, min = (int)Ayar(app, "min_dondurma_gun", 7);
        if (gun < min) throw new Hata($"Bir dondurma en az {min} gün olmalı.");
        // gun_sayisi is stored for every freeze, pending or out-of-limit ones included, because
        // UyelikOnce sums it for approved freezes.
        x["gun_sayisi"] = gun;
        if (x.Metin("durum") != "onaylandi" || x.Bool("limit_disi")) return;
        // Sums the membership's other approved, in-limit freezes. Excluding this id keeps an
        // edited freeze from being counted twice.
        var k = app.Db.Satir("SELECT COALESCE(SUM(`gun_sayisi`),0) AS `gun`, COUNT(*) AS `adet` FROM `dondurma` WHERE `uyelik_id` = ? "
            + "AND `durum` = 'onaylandi' AND `limit_disi` = 0 AND `id` != ?", u.Id, x.Id)!;
        // Either limit can fail the save. With 30 days / 2 times allowed and 20 days / 1 time
        // used, a new 14-day freeze fails on days (34 > 30) even though the count (2) fits.
        if (k.Tam("gun") + gun > u.Tam("dondurma_hakki_gun") || k.Tam("adet") + 1 > u.Tam("dondurma_adedi"))
            throw new Hata($"Paketin dondurma hakkı aşılıyor: {u.Tam("dondurma_hakki_gun")} gün / {u.Tam("dondurma_adedi")} kez; kullanılan {k.Tam("gun")} gün, {k.Tam("adet")} kez.");
    }

    /// <summary>Onaylı dondurma aralığındaki rezervasyonlar iptal edilip iade edilir; üyelik (bitiş, durum) yeniden hesaplanır.</summary>
    public static void DondurmaSonra(Kayit x, Kayit? eski, Uygulama app)
    {
        // Only approved freezes cancel bookings, and only reserved or waitlisted ones whose
        // session date falls inside the inclusive range.
        if (x.Metin("durum") == "onaylandi")
            foreach (var r in app.Listele("rezervasyon", new Kosul
            {
                ["uyelik_id"] = x.Tam("uyelik_id"), ["durum"] = new[] { "rezerve", "bekleme" },
                ["seans_tarihi >="] = Gun(x["baslangic_tarihi"]), ["seans_tarihi <="] = Gun(x["bitis_tarihi"]),
            }))
                app.Kaydet("rezervasyon", new Kayit { ["durum"] = "iptal", ["aciklama"] = "Paket donduruldu." }, r.Id, null, KaydetSecenek.SessizSecenek);
        // Runs on every save, so any freeze change refreshes the membership's end date and status.
        UyelikYenile(app, x.Tam("uyelik_id"));
    }

    public static void DondurmaSilOnce(Kayit x, Uygulama app)
    {
        // Approved freezes can only be deleted when Yetkili(app) is true.
        if (x.Metin("durum") == "onaylandi" && !Yetkili(app))
            throw new Hata("Onaylanmış dondurmayı yalnızca yönetici silebilir; iptal edin.");
    }

    /// <summary>Açık rıza; VKİ (boy yoksa üyenin önceki boyu) ve bel/kalça oranı.</summary>
    public static void OlcumOnce(Kayit o, Kayit? eski, Uygulama app)
    {
        if (app.Bul("uye", o.Tam("uye_id")) is not { } uye || uye.Bos("kvkk_acik_riza"))
            throw new Hata("Üyenin açık rızası olmadan sağlık ve ölçüm verisi kaydedilemez.");
        o["egitmen_id"] ??= EgitmenId(app);
        // With no height on this record, uses the member's latest positive height dated on or
        // before this measurement, excluding this row.
        var boy = !o.Bos("boy_cm") ? o.Ondalik("boy_cm") : app.Db.DegerOndalik("SELECT `boy_cm` FROM `olcum` WHERE `uye_id` = ? AND `boy_cm` > 0 "
            + "AND `id` != ? AND `tarih` <= ? ORDER BY `tarih` DESC, `id` DESC LIMIT 1", uye.Id, o.Id, Gun(o["tarih"]));
        // BMI is kg × 10000 / cm²: 70 kg at 175 cm gives 700000 / 30625 ≈ 22.86, rounded to 22.9.
        // A missing height or weight clears it.
        o["vki"] = boy > 0 && !o.Bos("kilo_kg") ? Yuvarla(o.Ondalik("kilo_kg") * 10000m / (boy * boy), 1) : null;
        // Either girth missing clears the ratio. An 80 cm waist over a 100 cm hip gives 0.8.
        o["bel_kalca"] = o.Bos("bel_cm") || o.Bos("kalca_cm") ? null : Yuvarla(o.Ondalik("bel_cm") / o.Ondalik("kalca_cm"));
    }

    /// <summary>Sağlık notu olan ölçüm üyeyi işaretler (seans masasındaki kalp simgesi).</summary>
    public static void OlcumSonra(Kayit o, Uygulama app)
    {
        // This only sets the flag; nothing here clears it.
        if (!o.Bos("saglik_notu"))
            app.Kaydet("uye", new Kayit { ["saglik_uyarisi"] = 1 }, o.Tam("uye_id"), null, KaydetSecenek.SessizSecenek);
    }
}
