/*
 * Renders three documents onto a BelgeYazici, each from one record plus the application context: a
 * membership contract, a payment receipt and an instructor payout statement. Each method first
 * looks up related records through app.Bul. A missing member, package or instructor becomes an
 * empty Kayit, while a missing sale stays null so that sale-dependent sections are skipped. Most
 * free-text fields pass through K before display, and dates, money and phone numbers go through
 * their formatters instead. Each document is written in a fixed order: a header paragraph,
 * information boxes, tables and totals, a note, and signatures last.
 */
using CY.Belge;
using CY.Veri;
using static CY.Belge.BelgeBicim;
using static CY.Veri.Cevir;
using static CY.Veri.TurkishFormat;
using static SeansKapi.SessionRules;

namespace SeansKapi;

/// <summary>
/// Seans Kapı belge üreticileri. Üyelik sözleşmesi, makbuz ve eğitmen hakediş dökümü.
/// Hepsi <see cref="BelgeYazici"/>'ya yazar.
/// </summary>
public static class SkBelgeler
{
    /// <summary>Kara listelenmiş biçimleri nötrleştirir; gösterimden önce her metinde geçer.</summary>
    private static string K(object? x) => Kacis(Metin(x));

    /// <summary>Üyelik sözleşmesi — iptal kuralı, KVKK aydınlatması, taksit planıyla.</summary>
    public static void Sozlesme(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        // An unknown member or package becomes an empty Kayit, so the many field reads below need
        // no null checks.
        var uye = app.Bul("uye", kayit.Tam("uye_id")) ?? new Kayit();
        var paket = app.Bul("paket", kayit.Tam("paket_id")) ?? new Kayit();
        // The sale is optional; when it is null the header drops the sale number and the payment
        // plan box is never built.
        var satis = kayit.Bos("satis_id") ? null : app.Bul("satis", kayit.Tam("satis_id"));
        string firma = app.Ayar("firma_adi") ?? "";

        // These studio settings feed the rule sentences below; a zero penalty threshold or a zero
        // waitlist closing time removes its sentence entirely.
        int iptalSaat = (int)Ayar(app, "iptal_suresi_saat", 12);
        decimal gecOran = Ayar(app, "gec_iptal_kredi_orani", 100);
        int cezaEsigi = (int)Ayar(app, "gelmedi_ceza_esigi", 3);
        int engelGun = (int)Ayar(app, "rezervasyon_engel_gun", 7);
        int beklemeKapanis = (int)Ayar(app, "bekleme_kapanis_saat", 2);
        int minDondur = (int)Ayar(app, "min_dondurma_gun", 7);

        // A positive session total means a session-count package; otherwise the contract promises
        // unlimited use for the period and adds the time-based expiry clause.
        bool seansli = kayit.Tam("toplam_seans") > 0;
        // Lists active lesson types whose own cancellation window is set and differs from the
        // studio default, sorted by name. For example, with a default of 12 and a type set to 24,
        // this gives "name: 24 saat"; types with an empty value or with 12 are left out.
        List<string> istisnalar = [.. app.Listele("ders_tipi", new Kosul { ["aktif"] = 1}, "ad ASC")
            .Where(dt => !NullVeyaBos(dt["iptal_suresi_saat"]) && dt.Tam("iptal_suresi_saat") != iptalSaat)
            .Select(dt => K(dt["ad"]) + ": " + dt.Tam("iptal_suresi_saat") + " saat")];

        // Geçerli derslerin adı kategori listesinden okunur.
        var gecerli = paket.Metin("gecerli_kategoriler").Split(',')
            .Where(x => x.Length > 0 && x != "0").ToList();
        // Category codes come from a comma list with empty and "0" entries dropped, so "3,,0,5"
        // yields 3 and 5. Each code is mapped through Kategoriler, falling back to the raw code.
        // An empty list reads as "Tüm dersler".
        string gecerliAd = gecerli.Count > 0
            ? string.Join(", ", gecerli.Select(k => Kategoriler.GetValueOrDefault(k, k)))
            : "Tüm dersler";

        // The date is the sale date, or the membership start date when there is no sale or its
        // date is null.
        b.Paragraf($"Sözleşme no: **{K(kayit["uyelik_no"])}**"
            + (satis != null ? $" · Satış: {K(satis["satis_no"])}" : "")
            + $" · Tarih: {TarihBicim(satis?["tarih"] ?? kayit["baslangic_tarihi"])}");

        // The session line combines count, makeup sessions and weekly limit; 10 sessions, 2 extra
        // and a limit of 3 give "10 seans + 2 telafi, haftada en çok 3 ders".
        b.IkiSutun(sol => sol.Kutu("Üye", k => k.TanimTablosu([
            ("Ad soyad", K(uye["ad_soyad"])), ("Telefon", TelefonBicim(uye.Metin("telefon"))),
            ("E-posta", K(uye["eposta"])), ("Üye no", K(uye["uye_no"])),
        ])), sag => sag.Kutu("Paket", k => k.TanimTablosu([
            ("Paket", K(paket["ad"])),
            ("Geçerlilik", $"{TarihBicim(kayit["baslangic_tarihi"])} – {TarihBicim(kayit["bitis_tarihi"])} "
                + $"({kayit.Tam("gecerlilik_gun")} gün)"),
            ("Seans hakkı", (seansli
                ? $"{kayit.Tam("toplam_seans")} seans"
                    + (kayit.Tam("ek_seans") > 0 ? $" + {kayit.Tam("ek_seans")} telafi" : "")
                : "Süre boyunca sınırsız")
                + (kayit.Tam("haftalik_limit") > 0 ? $", haftada en çok {kayit.Tam("haftalik_limit")} ders" : "")),
            ("Geçerli dersler", gecerliAd),
            ("Bedel (KDV dahil)", ParaBicim(kayit["brut_tutar"])),
        ])));

        // Ders, iptal ve katılım kuralları — sözleşmenin omurgası; her biri ayrı bir madde.
        string[] kurallar =
        [
            "Derslere rezervasyonla katılınır. Kontenjan salondaki çalışır alet sayısı kadardır; dolu derste "
                + "üye bekleme listesine alınır. Yer açıldığında sıradaki uygun üye otomatik olarak derse "
                + "kaydedilir ve seans paketinden düşülür"
                + (beklemeKapanis > 0 ? $"; derse {beklemeKapanis} saatten az kala açılan yerler için ilk "
                    + "onaylayan alır" : "") + ".",
            $"Ders başlangıcından en az **{iptalSaat} saat** önce yapılan iptallerde seans iade edilir"
                + (istisnalar.Count > 0 ? $" (farklı süreli dersler: {string.Join("; ", istisnalar)})" : "") + ".",
            $"Bu süreden sonra yapılan iptal **geç iptal** sayılır. Paketin aylık "
                + $"**{kayit.Tam("aylik_ucretsiz_gec_iptal")}** ücretsiz geç iptal hakkı vardır; hak "
                + $"kullanıldıktan sonraki geç iptallerde seansın **%{SayiKisa(gecOran, 0)}**'i yanar.",
            "Rezervasyon yapıp derse gelmeyen üyenin seansı yanar."
                + (cezaEsigi > 0 ?
                    $" Son 30 günde **{cezaEsigi}** kez gelmeyen üyenin yeni rezervasyon yapması "
                    + $"**{engelGun} gün** süreyle durdurulur." : ""),
            "Üye kendi seviyesine (başlangıç / orta / ileri) uygun derslere yazılır; seviye geçişini eğitmen "
                + "onaylar. Hamile pilates dersleri yalnızca hamile üyelere açıktır.",
            "Stüdyo, en az katılımcı sayısına ulaşmayan ya da zorunlu durumlarda dersi iptal edebilir; bu durumda "
                + "seans iade edilir.",
            $"Paket **{kayit.Tam("dondurma_hakki_gun")} gün / {kayit.Tam("dondurma_adedi")} kez** dondurulabilir "
                + $"(her dondurma en az {minDondur} gün). Dondurulan süre bitiş tarihine eklenir; dondurma "
                + "aralığındaki rezervasyonlar iptal edilip iade edilir. Sağlık raporu gibi durumlar stüdyo "
                + "yönetiminin onayıyla limit dışı değerlendirilir.",
            "Paket bitiş tarihinde kullanılmayan seanslar yanar ve iade edilmez"
                + (seansli ? "" : " (süreli üyelikte süre sonunda üyelik sona erer)") + ".",
            "Taksitli ödemelerde vadesi geçen tutar için rezervasyon ve giriş kısıtlanabilir.",
        ];
        // The rules are printed as one left-aligned paragraph each, numbered from 1 in array
        // order.
        b.Kutu("Ders, iptal ve katılım kuralları", k =>
        {
            for (int i = 0; i < kurallar.Length; i++)
                k.Paragraf((i + 1) + ". " + kurallar[i], Hiza.Sola);
        });

        // Taksit planı — satışa bağlı tahsilatlar.
        if (satis != null)
        {
            // Cancelled collections are excluded; ordering by installment number puts the down
            // payment (number 0) first.
            var tahsilatlar = app.Listele("tahsilat", new Kosul { ["satis_id"] = satis.Id, ["durum !="] = "iptal"},
                "taksit_no ASC, vade_tarihi ASC");
            // With no active collections the whole payment plan box is omitted.
            if (tahsilatlar.Count > 0)
            {
                var satirlar = tahsilatlar.Select(t =>
                {
                    // Number 0 is always the down payment; other rows read "n. taksit" only when
                    // the sale's payment form is "taksit", and "Peşin" otherwise.
                    string etiket = t.Tam("taksit_no") == 0 ? "Peşinat"
                        : satis.Metin("odeme_sekli") == "taksit" ? t.Tam("taksit_no") + ". taksit" : "Peşin";
                    return new[]
                    {
                        etiket, TarihBicim(t["vade_tarihi"]), ParaBicim(t["tutar"]), ParaBicim(t["odenen_tutar"])
                    };
                }).ToList();
                b.Kutu("Ödeme planı", k =>
                {
                    // Column indices 2 and 3, counting from zero, are the two money columns, Tutar
                    // and Ödenen.
                    k.Tablo(new[] { "Ödeme", "Vade", "Tutar", "Ödenen" }, satirlar, sagdakiler: new[] { 2, 3 });
                    // These totals come from the sale record itself, not from summing the listed
                    // rows.
                    k.Toplamlar([("KDV", ParaBicim(satis["kdv_toplam"])), ("Satış toplamı (KDV dahil)", ParaBicim(satis["genel_toplam"]))]);
                });
            }
        }

        // A consent flag counts as given whenever its field is non-empty.
        b.Not($"Kişisel verileriniz 6698 sayılı KVKK kapsamında üyelik hizmetinin yürütülmesi amacıyla işlenir. "
            + $"Sağlık ve vücut ölçüm verileriniz yalnızca ayrıca açık rıza vermeniz hâlinde kaydedilir ve "
            + $"yalnızca eğitmen ve stüdyo yönetimince görülür. Ticari ileti izni: "
            + $"{(!uye.Bos("iys_izin") ? "verildi" : "verilmedi")}. Açık rıza: "
            + $"{(!uye.Bos("kvkk_acik_riza") ? "verildi" : "verilmedi")}.");

        // The studio signature falls back to "Stüdyo" when the company name setting is empty.
        b.Imzalar(new Signature("Üye", uye.Metin("ad_soyad"), "İmza"),
                  new Signature(firma.Length > 0 ? firma : "Stüdyo", "Yetkili", "İmza / kaşe"));
    }

    /// <summary>Tahsilat makbuzu — ödeyen, ödeme şekli, tutarın yazıyla hâli.</summary>
    public static void Makbuz(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        // Same fallback as in the contract: an unknown member renders as an empty record.
        var uye = app.Bul("uye", kayit.Tam("uye_id")) ?? new Kayit();
        var satis = kayit.Bos("satis_id") ? null : app.Bul("satis", kayit.Tam("satis_id"));
        // The paid amount drives both the bold figure and its written-out form, so the two always
        // agree.
        decimal tutar = kayit.Ondalik("odenen_tutar");

        // An unpaid record shows its due date in place of the payment date.
        b.Paragraf($"No: **{K(kayit["makbuz_no"])}** · Tarih: "
            + TarihBicim(kayit.Bos("odeme_tarihi") ? kayit["vade_tarihi"] : kayit["odeme_tarihi"]));

        var ciftler = new List<(string, string)>
        {
            ("Ödeyen", $"{K(uye["ad_soyad"])} ({K(uye["uye_no"])})"),
            ("Açıklama", kayit.Bos("aciklama") ? "Üyelik ödemesi" : K(kayit["aciklama"])),
        };
        if (satis != null) ciftler.Add(("Satış", $"{K(satis["satis_no"])} · {ParaBicim(satis["genel_toplam"])}"));
        // The payment method code is shown through app.Goster as a display label, or as a dash
        // when empty.
        ciftler.Add(("Ödeme şekli", kayit.Bos("odeme_sekli") ? "—" : app.Goster("tahsilat", "odeme_sekli", kayit["odeme_sekli"])));
        ciftler.Add(("Tutar", $"**{ParaBicim(tutar)}**"));
        ciftler.Add(("Yazıyla", Yaziyla(tutar)));
        b.Kutu("Ödeme bilgisi", k => k.TanimTablosu(ciftler));
        if (satis != null)
        {
            // Outstanding balance is recomputed from the database across all non-cancelled
            // collections of the sale; a null paid amount counts as 0 and no rows gives 0. For
            // example, two 1000 rows with 1000 paid and null paid leave 1000.
            decimal kalan = app.Db.DegerOndalik(
                "SELECT COALESCE(SUM(`tutar` - COALESCE(`odenen_tutar`,0)),0) FROM `tahsilat` WHERE `satis_id` = ? AND `durum` != 'iptal'",
                satis.Id);
            b.Toplamlar([("Ödeme planında kalan", ParaBicim(kalan))]);
        }

        b.Not("Bu makbuz stüdyo içi tahsilat belgesidir; mali belge (e-Arşiv fatura) satış için ayrıca düzenlenir.");
        // The receiving party is the user who created the record; if that name is blank, the
        // company name is used.
        string kasa = app.KullaniciAdi(kayit.TamVeyaNull("olusturan_id"));
        b.Imzalar(new Signature("Teslim eden", uye.Metin("ad_soyad")),
                  new Signature("Teslim alan", string.IsNullOrWhiteSpace(kasa) ? (app.Ayar("firma_adi") ?? "") : kasa));
    }

    /// <summary>Eğitmene ödeme özeti — seans listesiyle birlikte.</summary>
    public static void HakedisDokumu(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        var e = app.Bul("egitmen", kayit.Tam("egitmen_id")) ?? new Kayit();
        // Only sessions attached to this payout are listed, in chronological order.
        var seanslar = app.Listele("ders_seans", new Kosul { ["hakedis_id"] = kayit.Id},
            "tarih ASC, baslangic_saati ASC");

        b.Paragraf($"{K(kayit["hakedis_no"])} · {TarihBicim(kayit["donem_bas"])} – {TarihBicim(kayit["donem_bit"])}");

        var ciftler = new List<(string, string)>
        {
            ("Ad soyad", K(e["ad_soyad"])), ("Çalışma tipi", app.Goster("egitmen", "calisma_tipi", e["calisma_tipi"])),
            ("IBAN", K(e["iban"])),
        };
        if (!kayit.Bos("esmm_no")) ciftler.Add(("e-SMM / fatura", K(kayit["esmm_no"])));
        b.Kutu("Eğitmen", k => k.TanimTablosu(ciftler));

        // The rule label is looked up per session through SeansUcreti, while the amount is the
        // stored payout for that session; the participant count is formatted with the Turkish
        // culture.
        var satirlar = seanslar.Select(s => new[]
        {
            TarihBicim(s["tarih"]) + " " + SaatMetni(s["baslangic_saati"]),
            K(app.GorunumAdi("ders_tipi", s.Tam("ders_tipi_id"))),
            s.Tam("katilan_sayisi").ToString(TurkishFormat.Kultur),
            K(SeansUcreti(app, s).Kural),
            ParaBicim(s.Ondalik("hakedis_tutar")),
        }).ToList();
        // A placeholder row with five cells keeps the table aligned with its five headers when no
        // session is attached.
        if (satirlar.Count == 0) satirlar.Add(["Seans yok", "", "", "", ""]);
        b.Tablo(["Seans", "Ders", "Katılımcı", "Kural", "Tutar"], satirlar, sagdakiler: [2, 4]);

        // Optional lines appear only when their value is non-zero. Deductions and withholding are
        // shown with a leading minus, and the gross and net figures are the stored values rather
        // than being recomputed from these lines.
        var topl = new List<(string, string)> { ($"Ders ücretleri ({kayit.Tam("seans_sayisi")} seans)", ParaBicim(kayit["ders_toplami"])) };
        if (kayit.Ondalik("ek_odeme") != 0) topl.Add(("Prim / ek ödeme", ParaBicim(kayit["ek_odeme"])));
        if (kayit.Ondalik("kesinti") != 0) topl.Add(("Kesinti", "-" + ParaBicim(kayit["kesinti"])));
        topl.Add(("Brüt", ParaBicim(kayit["brut_tutar"])));
        // Rates are shown with up to two decimals through SayiKisa, next to the stored amount.
        if (kayit.Ondalik("stopaj_tutari") != 0) topl.Add(($"Stopaj (%{SayiKisa(kayit["stopaj_orani"], 2)})", "-" + ParaBicim(kayit["stopaj_tutari"])));
        if (kayit.Ondalik("kdv_tutari") != 0) topl.Add(($"KDV (%{SayiKisa(kayit["kdv_orani"], 2)})", ParaBicim(kayit["kdv_tutari"])));
        topl.Add(("Net ödenecek", ParaBicim(kayit["net_odenecek"])));
        b.Toplamlar(topl);

        b.Not("Katılımcı sayısı yoklamada \"katıldı\" işaretlenen üyelerdir. Ücret kuralları ders tipinden ya da "
            + "eğitmene özel tanımdan alınmıştır.");
        // The approver signature uses the company name, or "Stüdyo" when the setting is null.
        b.Imzalar(new Signature("Eğitmen", e.Metin("ad_soyad")),
                  new Signature(app.Ayar("firma_adi") ?? "Stüdyo", "Onaylayan"));
    }
}
