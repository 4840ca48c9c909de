/*
 * Plugs a studio-booking sector into the ArayuzSektoru host: fixed login and company texts, a
 * brand record, and one Davranislar method that registers per-table hooks on the given Davranis.
 * The registrations cover computed columns read by SQL from the shared app.Db, save and delete
 * guards mostly forwarded to SessionRules, row colours, instructor-only list filters, dashboard
 * panels, reports, documents and custom pages. EkranSenaryolari queries current ders_seans rows to
 * build screen scenarios, so its output depends on the data at enumeration time.
 */
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace SeansKapi;

/// <summary>SeansKapı sektör modülü; alan bilgisi burada.</summary>
public sealed class SeansKapiSektoru : ArayuzSektoru
{
    public override string GirisBasligi => "Reformer rezervasyonu, paket kredisi ve eğitmen hakedişi tek ekranda.";
    public override string FirmaEtiketi => "Stüdyo";
    public override string FirmaOrnegi => "Örn. Denge Reformer Pilates Stüdyosu";
    public override string DemoFirmaAdi => "Denge Reformer Pilates Stüdyosu";

    /// <summary>
    /// Registers every table behaviour on d, one table block at a time; each lambda receives the
    /// record and the app, and most business rules are passed on to SessionRules or the Sk helper
    /// classes. SkTestler.Kaydet(d) runs last, after all hooks above are registered.
    /// </summary>
    public override void Davranislar(Davranis d)
    {
        // ---- üye ----
        d.Sanal("uye", "kalan_seans", (k, app) => app.Db.DegerOndalik(
            "SELECT COALESCE(SUM(`kalan_seans`),0) FROM `uyelik` WHERE `uye_id` = ? AND `durum` IN ('aktif','donduruldu','beklemede') AND `toplam_seans` > 0", k.Id));
        // Latest end date among live memberships; the Length > 0 pattern maps both a null and an
        // empty text result to null, so the column carries no empty string.
        d.Sanal("uye", "paket_bitis", (k, app) => (object?)(app.Db.DegerMetin(
            "SELECT MAX(`bitis_tarihi`) FROM `uyelik` WHERE `uye_id` = ? AND `durum` IN ('aktif','donduruldu','beklemede')", k.Id) is { Length: > 0 } b ? b : null));
        d.Sanal("uye", "geciken_borc", (k, app) => (object)SessionRules.UyeBorc(app, k.Id));
        d.DetayEk("uye", (k, app) => SkArayuz.UyeDetay(k, app));
        // Checks run in order, so kara_liste wins over debt and debt wins over pasif: a pasif
        // member with geciken_borc 100 is coloured sari, not gri.
        d.SatirRengi("uye", (k, app) => k.Metin("durum") == "kara_liste" ? "kirmizi"
            : k.Ondalik("geciken_borc") > 0 ? "sari"
            : k.Metin("durum") == "pasif" ? "gri" : null);

        // ---- paket satışı/üyeliği ----
        d.KaydetOnce("uyelik", (u, eski, app, kalemler) => SessionRules.UyelikOnce(u, eski, app));
        d.KaydetSonra("uyelik", (u, eski, app, kalemler) => SessionRules.UyelikSonra(u, eski, app));
        d.DetayEk("uyelik", (u, app) => SkArayuz.UyelikDetay(u, app));
        d.SatirRengi("uyelik", (k, app) =>
        {
            var durum = k.Metin("durum");
            if (durum == "bitti" || durum == "iptal") return "gri";
            // The low-credit warning applies only to counted packs: toplam_seans 10 with
            // kalan_seans 2 gives sari, kalan_seans 3 gives no colour, and toplam_seans 0 never
            // turns yellow.
            return k.Tam("toplam_seans") > 0 && k.Ondalik("kalan_seans") <= 2 ? "sari" : null;
        });

        // ---- dondurma ----
        d.KaydetOnce("dondurma", (x, eski, app, kalemler) => SessionRules.DondurmaOnce(x, eski, app));
        d.KaydetSonra("dondurma", (x, eski, app, kalemler) => SessionRules.DondurmaSonra(x, eski, app));
        d.SilOnce("dondurma", (x, app) => SessionRules.DondurmaSilOnce(x, app));
        // After a dondurma row is deleted, the membership it pointed to through uyelik_id is
        // passed to SessionRules.UyelikYenile.
        d.SilSonra("dondurma", (x, app) => SessionRules.UyelikYenile(app, x.Tam("uyelik_id")));
        d.SatirRengi("dondurma", (k, app) => k.Metin("durum") == "talep" ? "sari"
            : k.Metin("durum") is "reddedildi" or "iptal" ? "gri" : null);

        // ---- ölçüm ----
        d.KaydetOnce("olcum", (o, eski, app, kalemler) => SessionRules.OlcumOnce(o, eski, app));
        d.KaydetSonra("olcum", (o, eski, app, kalemler) => SessionRules.OlcumSonra(o, app));
        d.DetayEk("olcum", (o, app) => SkArayuz.OlcumDetay(o, app));
        // For instructors, measurement lists are limited to the uye_id values returned by
        // EgitmenUyeleri; for other users the hook returns null.
        d.ListeKosul("olcum", app => SessionRules.EgitmenMi(app) ? new Kosul { ["uye_id"] = SessionRules.EgitmenUyeleri(app) } : null);

        // ---- ders seansı ----
        d.KaydetOnce("ders_seans", (s, eski, app, kalemler) => SessionRules.SeansOnce(s, eski, app));
        d.KaydetSonra("ders_seans", (s, eski, app, kalemler) => SessionRules.SeansSonra(s, eski, app));
        d.SilOnce("ders_seans", (s, app) =>
        {
            // Deletion is refused as soon as either yoklama_tamam or hakedis_id holds any value.
            if (!s.Bos("yoklama_tamam") || !s.Bos("hakedis_id"))
                throw new Hata("Yoklaması alınmış ya da hakedişe girmiş seans silinemez.");
        });
        d.ListeKosul("ders_seans", EgitmenKosulu);
        // iptal takes priority as gri; a planli session is red only with a positive capacity, so
        // kapasite 6 with dolu_sayisi 6 is kirmizi while kapasite 0 never is.
        d.SatirRengi("ders_seans", (k, app) =>
            k.Metin("durum") == "iptal" ? "gri"
            : k.Metin("durum") == "planli" && k.Tam("kapasite") > 0 && k.Tam("dolu_sayisi") >= k.Tam("kapasite") ? "kirmizi" : null);

        // ---- rezervasyon ----
        d.KaydetOnce("rezervasyon", (r, eski, app, kalemler) => SessionRules.RezOnce(r, eski, app));
        d.KaydetSonra("rezervasyon", (r, eski, app, kalemler) => SessionRules.RezSonra(r, eski, app));
        d.SilOnce("rezervasyon", (r, app) => SessionRules.RezSilOnce(r, app));
        d.SilSonra("rezervasyon", (r, app) => SessionRules.RezSilSonra(r, app));
        d.ListeKosul("rezervasyon", EgitmenKosulu);
        // A gec_iptal reservation is red only when its credit burned (kredi_durumu yandi);
        // otherwise it gets the default null colour.
        d.SatirRengi("rezervasyon", (k, app) => k.Metin("durum") switch
        {
            "bekleme" => "sari",
            "katildi" => "yesil",
            "gelmedi" => "kirmizi",
            "iptal" or "ders_iptal" => "gri",
            "gec_iptal" => k.Metin("kredi_durumu") == "yandi" ? "kirmizi" : null,
            _ => null,
        });

        // ---- satış ----
        d.KaydetOnce("satis", (s, eski, app, kalemler) => SessionRules.SatisOnce(s, eski, app, kalemler));
        d.KaydetSonra("satis", (s, eski, app, kalemler) => SessionRules.SatisSonra(s, eski, app));
        d.SilOnce("satis", (s, app) =>
        {
            // Only onaylandi sales are blocked here; rows in any other state, such as taslak, can
            // still be deleted.
            if (s.Metin("durum") == "onaylandi")
                throw new Hata("Onaylanmış satış silinemez; iptal edin.");
        });
        d.SatirRengi("satis", (k, app) => k.Metin("durum") == "taslak" ? "sari"
            : k.Metin("durum") == "iptal" ? "gri" : null);

        // ---- tahsilat ----
        d.Sanal("tahsilat", "gecikme_gun", (k, app) => (object)SessionRules.GecikmeGun(k));
        d.KaydetOnce("tahsilat", (t, eski, app, kalemler) => SessionRules.TahsilatOnce(t, eski, app));
        d.SilOnce("tahsilat", (t, app) =>
        {
            // Users who are not Yetkili may delete only an unlinked, unpaid row: a satis_id or an
            // odenen_tutar above 0 throws, while Yetkili users skip both checks.
            if (!SessionRules.Yetkili(app) && (!t.Bos("satis_id") || t.Ondalik("odenen_tutar") > 0))
                throw new Hata("Ödeme planı ya da ödenmiş tahsilat satırını yalnızca yönetici silebilir; gerekirse iptal ettirin.");
        });
        d.SatirRengi("tahsilat", (k, app) => k.Metin("durum") == "gecikti" ? "kirmizi"
            : k.Metin("durum") == "iptal" ? "gri" : k.Metin("durum") == "kismi" ? "sari" : null);

        // ---- hakediş ----
        d.KaydetOnce("egitmen_hakedis", (h, eski, app, kalemler) => SessionRules.HakedisOnce(h, eski, app));
        d.SilOnce("egitmen_hakedis", (h, app) => SessionRules.HakedisSilOnce(h, app));
        d.ListeKosul("egitmen_hakedis", EgitmenKosulu);
        d.SatirRengi("egitmen_hakedis", (k, app) => k.Metin("durum") == "taslak" ? "sari" : null);

        // ---- eğitmen yalnızca kendi kaydını görsün ----
        d.ListeKosul("egitmen", app => SessionRules.EgitmenMi(app) ? new Kosul { ["id"] = SessionRules.EgitmenId(app).GetValueOrDefault() } : null);

        // ---- varsayılan ----
        d.Varsayilan("paket", "kdv_orani", app => (object)SessionRules.Ayar(app, "kdv_orani", 20m));

        // ---- paket ----
        d.SatirRengi("paket", (k, app) => k.Bos("aktif") ? "gri" : null);

        // ---- salon ----
        d.Sanal("salon_alan", "calisir_alet", (k, app) => (object)app.Db.DegerTam(
            "SELECT COUNT(*) FROM `alet` WHERE `salon_alan_id` = ? AND `durum` = 'aktif'", k.Id));
        d.Sanal("salon_alan", "toplam_alet", (k, app) => (object)app.Db.DegerTam(
            "SELECT COUNT(*) FROM `alet` WHERE `salon_alan_id` = ?", k.Id));
        // Usage counts only reservations on this equipment with durum katildi; booked, cancelled
        // or missed ones are excluded.
        d.Sanal("alet", "kullanim", (k, app) => (object)app.Db.DegerTam(
            "SELECT COUNT(*) FROM `rezervasyon` WHERE `alet_id` = ? AND `durum` = 'katildi'", k.Id));
        d.KaydetOnce("alet", (a, eski, app, kalemler) => SessionRules.AletOnce(a, eski));
        d.KaydetSonra("alet", (a, eski, app, kalemler) => SessionRules.AletSonra(a, eski, app));
        d.SatirRengi("alet", (k, app) => k.Metin("durum") switch
        {
            "arizali" => "kirmizi",
            "bakimda" => "sari",
            "kullanim_disi" => "gri",
            _ => null,
        });

        // ---- pano ----
        d.PanoOzel(6, app => SkArayuz.PanoBugun(app));
        d.PanoOzel(7, app => SkArayuz.PanoYenileme(app));

        // ---- raporlar ----
        d.Rapor("ertelenmis-gelir", (app, ctx) => SkRaporlar.ErtelenmisGelir(app, ctx));
        d.Rapor("borc-yaslandirma", (app, ctx) => SkRaporlar.BorcYaslandirma(app, ctx));

        // ---- belgeler ----
        d.BelgeKosulu("sozlesme", (k, app) => k.Metin("durum") != "iptal");
        d.BelgeKosulu("makbuz", (k, app) => k.Ondalik("odenen_tutar") > 0);
        d.BelgeYaz("sozlesme", (b, k, app) => SkBelgeler.Sozlesme(b, k, app));
        d.BelgeYaz("makbuz", (b, k, app) => SkBelgeler.Makbuz(b, k, app));
        d.BelgeYaz("hakedis-dokumu", (b, k, app) => SkBelgeler.HakedisDokumu(b, k, app));

        // ---- özel sayfalar ----
        d.Sayfa("program", (app, ctx) => ProgramSayfasi.Ciz(app, ctx));
        d.Sayfa("seans-masasi", (app, ctx) => SeansMasasiSayfasi.Ciz(app, ctx));
        d.Sayfa("takip", (app, ctx) => TakipSayfasi.Ciz(app, ctx));
        d.Sayfa("hakedis", (app, ctx) => HakedisSayfasi.Ciz(app, ctx));

        d.IslemAdi("goruntule", "Görüntüledi");
        d.Demo(app => SkDemo.Seed(app));
        SkTestler.Kaydet(d);
    }

    /// <summary>
    /// Shared instructor filter for ders_seans, rezervasyon and egitmen_hakedis: restricts
    /// egitmen_id to the current instructor, using 0 when the id is missing, and returns null for
    /// other users.
    /// </summary>
    static Kosul? EgitmenKosulu(Uygulama app) =>
        SessionRules.EgitmenMi(app) ? new Kosul { ["egitmen_id"] = SessionRules.EgitmenId(app).GetValueOrDefault() } : null;

    /// <summary>
    /// Each of the first three scenarios is yielded only when a matching session exists, taking one
    /// row through the limit of 1; the last two are always yielded. As an iterator, the queries run
    /// only while the caller enumerates.
    /// </summary>
    public override IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app)
    {
        // Planned sessions with at least one waiting entry, earliest date first.
        var bekleyen = app.Listele("ders_seans", new Kosul { ["durum"] = "planli", ["bekleyen_sayisi >"] = 0 }, "tarih ASC", 1).FirstOrDefault();
        if (bekleyen is not null) yield return new EkranSenaryosu("sayfa-seans-masasi-bekleme", "s:seans-masasi", new { seans = bekleyen.Id });
        // Planned sessions from today onward with more than two filled places; sessions on the
        // same date are ordered by start time.
        var dolu = app.Listele("ders_seans", new Kosul { ["tarih >="] = TurkishFormat.Bugun(), ["durum"] = "planli", ["dolu_sayisi >"] = 2 }, "tarih ASC, baslangic_saati ASC", 1).FirstOrDefault();
        if (dolu is not null) yield return new EkranSenaryosu("sayfa-seans-masasi-harita", "s:seans-masasi", new { seans = dolu.Id });
        // The most recent planned session dated before today is used for the yoklama scenario.
        var gecmis = app.Listele("ders_seans", new Kosul { ["durum"] = "planli", ["tarih <"] = TurkishFormat.Bugun() }, "tarih DESC", 1).FirstOrDefault();
        if (gecmis is not null) yield return new EkranSenaryosu("sayfa-seans-masasi-yoklama", "s:seans-masasi", new { seans = gecmis.Id });
        // The program page is opened for the date seven days after today.
        yield return new EkranSenaryosu("sayfa-program-gelecek-hafta", "s:program", new { hafta = TurkishFormat.TarihEkle(TurkishFormat.Bugun(), 7, "day") });
        // The month key is the first seven characters of today's date string, so Bugun must return
        // at least seven characters or the range slice throws.
        yield return new EkranSenaryosu("sayfa-hakedis-bu-ay", "s:hakedis", new { ay = TurkishFormat.Bugun()[..7] });
    }

    /// <summary>
    /// Built once per instance by the initializer and exposed read-only; each GirisMaddeleri entry
    /// pairs a key and a text separated by a '|' character.
    /// </summary>
    public override Marka Marka { get; } = new()
    {
        Ad = "SeansKapı",
        AsciiAd = "SeansKapi",
        UrunKodu = "SK",
        Sektor = "Spor Salonu, Pilates ve Fitness Stüdyoları",
        Slogan = "Alet bazlı rezervasyon, paket ve eğitmen hakedişi",
        Renk = "#9d174d",
        Ikon = "spor",
        Surum = "1.0.0",
        GirisMaddeleri = ["izgara|Alet bazlı kapasite, reformer yerleşim haritası ve seans masası", "takvim|Haftalık ders programı, kopyalama ve akıllı bekleme listesi", "kart|Seans paketi, kredi, geç iptal kuralı ve paket dondurma", "cuzdan|Paket satışı, taksit planı, tahsilat ve borç yaşlandırma", "hesap|Eğitmen ücret kuralları, hakediş, stopaj ve EFT listesi"],
    };
}
