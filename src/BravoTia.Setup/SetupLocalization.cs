using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace BravoTia.Setup;

/// <summary>
/// Supplies the setup UI strings and translated engine status messages for the twelve setup
/// languages, and stores the user's language choice. Every translation array is indexed by the
/// numeric value of SetupLanguage, so the enum, the V parameter order and these tables must stay in
/// step.
/// </summary>
internal static class SetupLocalization
{
    private const string SettingsFileName = "settings.json";

    /// <summary>
    /// CultureFor and the system-language fallback read this table. A language added to
    /// SetupLanguage but left out here makes CultureFor throw KeyNotFoundException. Each two-letter
    /// prefix appears only once, so the fallback loop finds at most one match and dictionary order
    /// does not matter.
    /// </summary>
    private static readonly Dictionary<SetupLanguage, string> CultureNames = new()
    {
        [SetupLanguage.German] = "de-DE",
        [SetupLanguage.English] = "en-US",
        [SetupLanguage.French] = "fr-FR",
        [SetupLanguage.Spanish] = "es-ES",
        [SetupLanguage.Italian] = "it-IT",
        [SetupLanguage.Dutch] = "nl-NL",
        [SetupLanguage.Polish] = "pl-PL",
        [SetupLanguage.Portuguese] = "pt-BR",
        [SetupLanguage.Turkish] = "tr-TR",
        [SetupLanguage.Russian] = "ru-RU",
        [SetupLanguage.Czech] = "cs-CZ",
        [SetupLanguage.Swedish] = "sv-SE"
    };

    /// <summary>
    /// This is the order shown in the language picker. Each name is written in its own language, so
    /// users can find theirs whatever language the UI currently shows.
    /// </summary>
    public static IReadOnlyList<SetupLanguageDefinition> SupportedLanguages { get; } =
    [
        new SetupLanguageDefinition(SetupLanguage.German, "Deutsch"),
        new SetupLanguageDefinition(SetupLanguage.English, "English"),
        new SetupLanguageDefinition(SetupLanguage.French, "Français"),
        new SetupLanguageDefinition(SetupLanguage.Spanish, "Español"),
        new SetupLanguageDefinition(SetupLanguage.Italian, "Italiano"),
        new SetupLanguageDefinition(SetupLanguage.Dutch, "Nederlands"),
        new SetupLanguageDefinition(SetupLanguage.Polish, "Polski"),
        new SetupLanguageDefinition(SetupLanguage.Portuguese, "Português"),
        new SetupLanguageDefinition(SetupLanguage.Turkish, "Türkçe"),
        new SetupLanguageDefinition(SetupLanguage.Russian, "Русский"),
        new SetupLanguageDefinition(SetupLanguage.Czech, "Čeština"),
        new SetupLanguageDefinition(SetupLanguage.Swedish, "Svenska")
    ];

    /// <summary>
    /// Each value holds twelve strings in V's parameter order. Keys are matched ordinally, so
    /// callers must pass the exact spelling and case. A key not found here is shown as-is by Text
    /// rather than throwing.
    /// </summary>
    private static readonly Dictionary<string, string[]> Texts = new(StringComparer.Ordinal)
    {
        ["SetupTitle"] = V("BravoTia Setup", "BravoTia Setup", "Installation de BravoTia", "Instalación de BravoTia", "Installazione di BravoTia", "BravoTia-installatie", "Instalator BravoTia", "Instalação do BravoTia", "BravoTia Kurulumu", "Установка BravoTia", "Instalace BravoTia", "BravoTia-installation"),
        ["InstallTitle"] = V("BravoTia installieren", "Install BravoTia", "Installer BravoTia", "Instalar BravoTia", "Installa BravoTia", "BravoTia installeren", "Zainstaluj BravoTia", "Instalar BravoTia", "BravoTia'yı yükle", "Установить BravoTia", "Nainstalovat BravoTia", "Installera BravoTia"),
        ["InstallSubtitle"] = V("SEO-Analyse für Webseiten und lokale HTML-Dateien. Wähle Ordner und Verknüpfungen.", "SEO analysis for websites and local HTML files. Choose the folder and shortcuts.", "Analyse SEO pour sites web et fichiers HTML locaux. Choisis le dossier et les raccourcis.", "Análisis SEO de sitios web y archivos HTML locales. Elige la carpeta y los accesos directos.", "Analisi SEO per siti web e file HTML locali. Scegli cartella e collegamenti.", "SEO-analyse voor websites en lokale HTML-bestanden. Kies map en snelkoppelingen.", "Analiza SEO stron i lokalnych plików HTML. Wybierz folder i skróty.", "Análise SEO de sites e arquivos HTML locais. Escolha a pasta e os atalhos.", "Web siteleri ve yerel HTML dosyaları için SEO analizi. Klasörü ve kısayolları seçin.", "SEO-анализ сайтов и локальных HTML-файлов. Выберите папку и ярлыки.", "SEO analýza webů a místních HTML souborů. Zvolte složku a zástupce.", "SEO-analys för webbplatser och lokala HTML-filer. Välj mapp och genvägar."),
        ["UninstallTitle"] = V("BravoTia deinstallieren", "Uninstall BravoTia", "Désinstaller BravoTia", "Desinstalar BravoTia", "Disinstalla BravoTia", "BravoTia verwijderen", "Odinstaluj BravoTia", "Desinstalar BravoTia", "BravoTia'yı kaldır", "Удалить BravoTia", "Odinstalovat BravoTia", "Avinstallera BravoTia"),
        ["UninstallSubtitle"] = V("Entfernt BravoTia, Verknüpfungen und Windows-Einträge.", "Removes BravoTia, its shortcuts and Windows entries.", "Supprime BravoTia, ses raccourcis et ses entrées Windows.", "Elimina BravoTia, sus accesos directos y entradas de Windows.", "Rimuove BravoTia, i collegamenti e le voci di Windows.", "Verwijdert BravoTia, snelkoppelingen en Windows-vermeldingen.", "Usuwa BravoTia, skróty i wpisy systemu Windows.", "Remove o BravoTia, os atalhos e as entradas do Windows.", "BravoTia'yı, kısayollarını ve Windows kayıtlarını kaldırır.", "Удаляет BravoTia, ярлыки и записи Windows.", "Odebere BravoTia, zástupce a položky Windows.", "Tar bort BravoTia, genvägar och Windows-poster."),
        ["Language"] = V("Sprache", "Language", "Langue", "Idioma", "Lingua", "Taal", "Język", "Idioma", "Dil", "Язык", "Jazyk", "Språk"),
        ["InstallFolder"] = V("Installationsordner", "Installation folder", "Dossier d'installation", "Carpeta de instalación", "Cartella di installazione", "Installatiemap", "Folder instalacji", "Pasta de instalação", "Kurulum klasörü", "Папка установки", "Instalační složka", "Installationsmapp"),
        ["Browse"] = V("Durchsuchen", "Browse", "Parcourir", "Examinar", "Sfoglia", "Bladeren", "Przeglądaj", "Procurar", "Gözat", "Обзор", "Procházet", "Bläddra"),
        ["ChooseInstallFolder"] = V("Installationsordner auswählen", "Choose installation folder", "Choisir le dossier d'installation", "Elegir carpeta de instalación", "Scegli la cartella di installazione", "Installatiemap kiezen", "Wybierz folder instalacji", "Escolher pasta de instalação", "Kurulum klasörünü seçin", "Выберите папку установки", "Vyberte instalační složku", "Välj installationsmapp"),
        ["Shortcuts"] = V("Verknüpfungen", "Shortcuts", "Raccourcis", "Accesos directos", "Collegamenti", "Snelkoppelingen", "Skróty", "Atalhos", "Kısayollar", "Ярлыки", "Zástupci", "Genvägar"),
        ["DesktopShortcut"] = V("Desktop-Verknüpfung erstellen", "Create desktop shortcut", "Créer un raccourci sur le bureau", "Crear acceso directo en el escritorio", "Crea collegamento sul desktop", "Snelkoppeling op bureaublad maken", "Utwórz skrót na pulpicie", "Criar atalho na área de trabalho", "Masaüstü kısayolu oluştur", "Создать ярлык на рабочем столе", "Vytvořit zástupce na ploše", "Skapa genväg på skrivbordet"),
        ["QuickLaunchShortcut"] = V("Schnellstart-Verknüpfung erstellen", "Create Quick Launch shortcut", "Créer un raccourci de lancement rapide", "Crear acceso de inicio rápido", "Crea collegamento di avvio rapido", "Snelstartkoppeling maken", "Utwórz skrót szybkiego uruchamiania", "Criar atalho de inicialização rápida", "Hızlı başlatma kısayolu oluştur", "Создать ярлык быстрого запуска", "Vytvořit zástupce rychlého spuštění", "Skapa snabbstartsgenväg"),
        ["StartMenuShortcut"] = V("Startmenü-Einträge erstellen", "Create Start menu entries", "Créer les entrées du menu Démarrer", "Crear entradas en el menú Inicio", "Crea voci nel menu Start", "Startmenu-items maken", "Utwórz wpisy w menu Start", "Criar entradas no menu Iniciar", "Başlat menüsü girdileri oluştur", "Создать записи в меню «Пуск»", "Vytvořit položky v nabídce Start", "Skapa poster i Start-menyn"),
        ["LaunchAfterInstall"] = V("BravoTia nach der Installation starten", "Launch BravoTia after installation", "Lancer BravoTia après l'installation", "Iniciar BravoTia tras la instalación", "Avvia BravoTia dopo l'installazione", "BravoTia starten na installatie", "Uruchom BravoTia po instalacji", "Iniciar o BravoTia após a instalação", "Kurulumdan sonra BravoTia'yı başlat", "Запустить BravoTia после установки", "Spustit BravoTia po instalaci", "Starta BravoTia efter installationen"),
        ["LegalTitle"] = V("Lizenzbedingungen", "License terms", "Conditions de licence", "Condiciones de licencia", "Condizioni di licenza", "Licentievoorwaarden", "Warunki licencji", "Termos de licença", "Lisans koşulları", "Условия лицензии", "Licenční podmínky", "Licensvillkor"),
        ["LegalText"] = V(
            "BravoTia ist Software von ZalbeDex IT. Die Installation ist kostenlos; Premium-Funktionen (Berichte, KI-Prompts, Suchmaschinen-Einreichung) erfordern eine gültige Lizenz. Die Analysen sind Hinweise ohne Gewähr für Rankings. Die Software wird ohne Haftung für Folgeschäden bereitgestellt.",
            "BravoTia is software by ZalbeDex IT. Installing it is free; premium features (reports, AI prompts, search engine submission) require a valid license. The analyses are guidance without any guarantee of rankings. The software is provided without liability for consequential damages.",
            "BravoTia est un logiciel de ZalbeDex IT. L'installation est gratuite ; les fonctions premium (rapports, prompts IA, soumission aux moteurs de recherche) nécessitent une licence valide. Les analyses sont des conseils sans garantie de classement. Le logiciel est fourni sans responsabilité pour les dommages indirects.",
            "BravoTia es software de ZalbeDex IT. La instalación es gratuita; las funciones premium (informes, prompts de IA, envío a buscadores) requieren una licencia válida. Los análisis son orientaciones sin garantía de posicionamiento. El software se proporciona sin responsabilidad por daños indirectos.",
            "BravoTia è un software di ZalbeDex IT. L'installazione è gratuita; le funzioni premium (report, prompt IA, invio ai motori di ricerca) richiedono una licenza valida. Le analisi sono indicazioni senza garanzia di posizionamento. Il software è fornito senza responsabilità per danni indiretti.",
            "BravoTia is software van ZalbeDex IT. Installeren is gratis; premiumfuncties (rapporten, AI-prompts, aanmelding bij zoekmachines) vereisen een geldige licentie. De analyses zijn adviezen zonder garantie op rankings. De software wordt geleverd zonder aansprakelijkheid voor gevolgschade.",
            "BravoTia to oprogramowanie firmy ZalbeDex IT. Instalacja jest bezpłatna; funkcje premium (raporty, prompty AI, zgłaszanie do wyszukiwarek) wymagają ważnej licencji. Analizy są wskazówkami bez gwarancji pozycji. Oprogramowanie jest dostarczane bez odpowiedzialności za szkody pośrednie.",
            "BravoTia é um software da ZalbeDex IT. A instalação é gratuita; os recursos premium (relatórios, prompts de IA, envio a buscadores) exigem uma licença válida. As análises são orientações sem garantia de posicionamento. O software é fornecido sem responsabilidade por danos indiretos.",
            "BravoTia, ZalbeDex IT'nin bir yazılımıdır. Kurulum ücretsizdir; premium özellikler (raporlar, yapay zeka istemleri, arama motorlarına gönderim) geçerli bir lisans gerektirir. Analizler sıralama garantisi olmayan önerilerdir. Yazılım dolaylı zararlar için sorumluluk kabul edilmeden sunulur.",
            "BravoTia — программа компании ZalbeDex IT. Установка бесплатна; премиум-функции (отчёты, AI-промпты, отправка в поисковые системы) требуют действующей лицензии. Анализы являются рекомендациями без гарантии позиций. Программа предоставляется без ответственности за косвенный ущерб.",
            "BravoTia je software společnosti ZalbeDex IT. Instalace je zdarma; prémiové funkce (zprávy, AI prompty, odesílání vyhledávačům) vyžadují platnou licenci. Analýzy jsou doporučení bez záruky pozic. Software je poskytován bez odpovědnosti za následné škody.",
            "BravoTia är programvara från ZalbeDex IT. Installationen är gratis; premiumfunktioner (rapporter, AI-promptar, inskickning till sökmotorer) kräver en giltig licens. Analyserna är råd utan garanti för placeringar. Programvaran tillhandahålls utan ansvar för följdskador."),
        ["LegalAccept"] = V("Ich akzeptiere die Lizenzbedingungen", "I accept the license terms", "J'accepte les conditions de licence", "Acepto las condiciones de licencia", "Accetto le condizioni di licenza", "Ik accepteer de licentievoorwaarden", "Akceptuję warunki licencji", "Aceito os termos de licença", "Lisans koşullarını kabul ediyorum", "Я принимаю условия лицензии", "Přijímám licenční podmínky", "Jag godkänner licensvillkoren"),
        ["UninstallDescription"] = V("BravoTia wird aus diesem Ordner entfernt. Laufende Instanzen werden geschlossen.", "BravoTia will be removed from this folder. Running instances will be closed.", "BravoTia sera supprimé de ce dossier. Les instances en cours seront fermées.", "BravoTia se eliminará de esta carpeta. Las instancias en ejecución se cerrarán.", "BravoTia verrà rimosso da questa cartella. Le istanze in esecuzione verranno chiuse.", "BravoTia wordt uit deze map verwijderd. Actieve instanties worden gesloten.", "BravoTia zostanie usunięty z tego folderu. Uruchomione instancje zostaną zamknięte.", "O BravoTia será removido desta pasta. As instâncias em execução serão fechadas.", "BravoTia bu klasörden kaldırılacak. Çalışan örnekler kapatılacak.", "BravoTia будет удалён из этой папки. Запущенные экземпляры будут закрыты.", "BravoTia bude z této složky odebrán. Spuštěné instance budou ukončeny.", "BravoTia tas bort från den här mappen. Körande instanser stängs."),
        ["RemoveUserData"] = V("Benutzerdaten, Einstellungen und Lizenzcache ebenfalls entfernen", "Also remove user data, settings and license cache", "Supprimer aussi les données utilisateur, les paramètres et le cache de licence", "Eliminar también datos de usuario, ajustes y caché de licencia", "Rimuovi anche dati utente, impostazioni e cache della licenza", "Ook gebruikersgegevens, instellingen en licentiecache verwijderen", "Usuń także dane użytkownika, ustawienia i pamięć licencji", "Remover também dados do usuário, configurações e cache da licença", "Kullanıcı verilerini, ayarları ve lisans önbelleğini de kaldır", "Также удалить данные пользователя, настройки и кэш лицензии", "Odebrat také uživatelská data, nastavení a mezipaměť licence", "Ta även bort användardata, inställningar och licenscache"),
        ["Cancel"] = V("Abbrechen", "Cancel", "Annuler", "Cancelar", "Annulla", "Annuleren", "Anuluj", "Cancelar", "İptal", "Отмена", "Zrušit", "Avbryt"),
        ["Install"] = V("Installieren", "Install", "Installer", "Instalar", "Installa", "Installeren", "Zainstaluj", "Instalar", "Yükle", "Установить", "Instalovat", "Installera"),
        ["Uninstall"] = V("Deinstallieren", "Uninstall", "Désinstaller", "Desinstalar", "Disinstalla", "Verwijderen", "Odinstaluj", "Desinstalar", "Kaldır", "Удалить", "Odinstalovat", "Avinstallera"),
        ["Finish"] = V("Fertigstellen", "Finish", "Terminer", "Finalizar", "Fine", "Voltooien", "Zakończ", "Concluir", "Bitir", "Готово", "Dokončit", "Slutför"),
        ["Ready"] = V("Bereit.", "Ready.", "Prêt.", "Listo.", "Pronto.", "Gereed.", "Gotowe.", "Pronto.", "Hazır.", "Готово.", "Připraveno.", "Klar."),
        ["InstallStarted"] = V("Installation gestartet.", "Installation started.", "Installation démarrée.", "Instalación iniciada.", "Installazione avviata.", "Installatie gestart.", "Instalacja rozpoczęta.", "Instalação iniciada.", "Kurulum başladı.", "Установка начата.", "Instalace zahájena.", "Installationen har startat."),
        ["InstallSucceeded"] = V("BravoTia wurde erfolgreich installiert.", "BravoTia was installed successfully.", "BravoTia a été installé avec succès.", "BravoTia se instaló correctamente.", "BravoTia è stato installato correttamente.", "BravoTia is geïnstalleerd.", "BravoTia został pomyślnie zainstalowany.", "O BravoTia foi instalado com sucesso.", "BravoTia başarıyla yüklendi.", "BravoTia успешно установлен.", "BravoTia byl úspěšně nainstalován.", "BravoTia har installerats."),
        ["InstallFailed"] = V("Die Installation ist fehlgeschlagen.", "The installation failed.", "L'installation a échoué.", "La instalación ha fallado.", "L'installazione non è riuscita.", "De installatie is mislukt.", "Instalacja nie powiodła się.", "A instalação falhou.", "Kurulum başarısız oldu.", "Установка не удалась.", "Instalace se nezdařila.", "Installationen misslyckades."),
        ["UninstallConfirm"] = V("Soll BravoTia wirklich deinstalliert werden?", "Do you really want to uninstall BravoTia?", "Voulez-vous vraiment désinstaller BravoTia ?", "¿Seguro que quieres desinstalar BravoTia?", "Vuoi davvero disinstallare BravoTia?", "Wil je BravoTia echt verwijderen?", "Czy na pewno odinstalować BravoTia?", "Deseja realmente desinstalar o BravoTia?", "BravoTia'yı gerçekten kaldırmak istiyor musunuz?", "Действительно удалить BravoTia?", "Opravdu chcete BravoTia odinstalovat?", "Vill du verkligen avinstallera BravoTia?"),
        ["UninstallStarted"] = V("Deinstallation gestartet.", "Uninstallation started.", "Désinstallation démarrée.", "Desinstalación iniciada.", "Disinstallazione avviata.", "Verwijderen gestart.", "Odinstalowywanie rozpoczęte.", "Desinstalação iniciada.", "Kaldırma başladı.", "Удаление начато.", "Odinstalace zahájena.", "Avinstallationen har startat."),
        ["UninstallSucceeded"] = V("BravoTia wurde erfolgreich entfernt.", "BravoTia was removed successfully.", "BravoTia a été supprimé avec succès.", "BravoTia se eliminó correctamente.", "BravoTia è stato rimosso correttamente.", "BravoTia is verwijderd.", "BravoTia został pomyślnie usunięty.", "O BravoTia foi removido com sucesso.", "BravoTia başarıyla kaldırıldı.", "BravoTia успешно удалён.", "BravoTia byl úspěšně odebrán.", "BravoTia har tagits bort."),
        ["UninstallFailed"] = V("Die Deinstallation ist fehlgeschlagen.", "The uninstallation failed.", "La désinstallation a échoué.", "La desinstalación ha fallado.", "La disinstallazione non è riuscita.", "Het verwijderen is mislukt.", "Odinstalowanie nie powiodło się.", "A desinstalação falhou.", "Kaldırma başarısız oldu.", "Удаление не удалось.", "Odinstalace se nezdařila.", "Avinstallationen misslyckades.")
    };

    /// <summary>
    /// Keys are the exact German messages produced by the engine, compared ordinally. If the
    /// engine's wording changes, even by punctuation or case, the lookup misses and the German text
    /// passes through untranslated. Index 0 of each array repeats the key so German output is
    /// unchanged.
    /// </summary>
    private static readonly Dictionary<string, string[]> EngineMessages = new(StringComparer.Ordinal)
    {
        ["Prüfe laufende BravoTia-Instanzen."] = V("Prüfe laufende BravoTia-Instanzen.", "Checking running BravoTia instances.", "Vérification des instances BravoTia en cours.", "Comprobando instancias de BravoTia en ejecución.", "Controllo delle istanze di BravoTia in esecuzione.", "Actieve BravoTia-instanties controleren.", "Sprawdzanie uruchomionych instancji BravoTia.", "Verificando instâncias do BravoTia em execução.", "Çalışan BravoTia örnekleri denetleniyor.", "Проверка запущенных экземпляров BravoTia.", "Kontrola spuštěných instancí BravoTia.", "Kontrollerar körande BravoTia-instanser."),
        ["Bereite Installationsordner vor."] = V("Bereite Installationsordner vor.", "Preparing the installation folder.", "Préparation du dossier d'installation.", "Preparando la carpeta de instalación.", "Preparazione della cartella di installazione.", "Installatiemap voorbereiden.", "Przygotowywanie folderu instalacji.", "Preparando a pasta de instalação.", "Kurulum klasörü hazırlanıyor.", "Подготовка папки установки.", "Příprava instalační složky.", "Förbereder installationsmappen."),
        ["Entpacke BravoTia inklusive .NET/WPF-Laufzeit."] = V("Entpacke BravoTia inklusive .NET/WPF-Laufzeit.", "Extracting BravoTia including the .NET/WPF runtime.", "Extraction de BravoTia avec le runtime .NET/WPF.", "Extrayendo BravoTia con el runtime .NET/WPF.", "Estrazione di BravoTia con il runtime .NET/WPF.", "BravoTia uitpakken inclusief .NET/WPF-runtime.", "Rozpakowywanie BravoTia wraz ze środowiskiem .NET/WPF.", "Extraindo o BravoTia com o runtime .NET/WPF.", "BravoTia, .NET/WPF çalışma zamanıyla birlikte açılıyor.", "Распаковка BravoTia вместе со средой .NET/WPF.", "Rozbalování BravoTia včetně běhového prostředí .NET/WPF.", "Packar upp BravoTia inklusive .NET/WPF-körmiljön."),
        ["Installiere Deinstallationsroutine."] = V("Installiere Deinstallationsroutine.", "Installing the uninstaller.", "Installation du programme de désinstallation.", "Instalando el desinstalador.", "Installazione del programma di disinstallazione.", "Verwijderprogramma installeren.", "Instalowanie deinstalatora.", "Instalando o desinstalador.", "Kaldırma programı yükleniyor.", "Установка программы удаления.", "Instalace odinstalačního programu.", "Installerar avinstallationsprogrammet."),
        ["Erstelle Desktop-, Schnellstart- und Startmenü-Verknüpfungen."] = V("Erstelle Desktop-, Schnellstart- und Startmenü-Verknüpfungen.", "Creating desktop, Quick Launch and Start menu shortcuts.", "Création des raccourcis du bureau, du lancement rapide et du menu Démarrer.", "Creando accesos directos del escritorio, inicio rápido y menú Inicio.", "Creazione dei collegamenti su desktop, avvio rapido e menu Start.", "Snelkoppelingen voor bureaublad, snelstart en startmenu maken.", "Tworzenie skrótów na pulpicie, w szybkim uruchamianiu i w menu Start.", "Criando atalhos da área de trabalho, inicialização rápida e menu Iniciar.", "Masaüstü, hızlı başlatma ve Başlat menüsü kısayolları oluşturuluyor.", "Создание ярлыков на рабочем столе, в быстром запуске и в меню «Пуск».", "Vytváření zástupců na ploše, v rychlém spuštění a v nabídce Start.", "Skapar genvägar på skrivbordet, i snabbstart och i Start-menyn."),
        ["Registriere Deinstallation in Windows."] = V("Registriere Deinstallation in Windows.", "Registering the uninstaller in Windows.", "Enregistrement de la désinstallation dans Windows.", "Registrando la desinstalación en Windows.", "Registrazione della disinstallazione in Windows.", "Verwijderprogramma registreren in Windows.", "Rejestrowanie deinstalacji w systemie Windows.", "Registrando a desinstalação no Windows.", "Kaldırma Windows'a kaydediliyor.", "Регистрация удаления в Windows.", "Registrace odinstalace ve Windows.", "Registrerar avinstallationen i Windows."),
        ["Installation abgeschlossen."] = V("Installation abgeschlossen.", "Installation completed.", "Installation terminée.", "Instalación completada.", "Installazione completata.", "Installatie voltooid.", "Instalacja zakończona.", "Instalação concluída.", "Kurulum tamamlandı.", "Установка завершена.", "Instalace dokončena.", "Installationen är klar."),
        ["Schließe laufende BravoTia-Instanzen."] = V("Schließe laufende BravoTia-Instanzen.", "Closing running BravoTia instances.", "Fermeture des instances BravoTia en cours.", "Cerrando instancias de BravoTia en ejecución.", "Chiusura delle istanze di BravoTia in esecuzione.", "Actieve BravoTia-instanties sluiten.", "Zamykanie uruchomionych instancji BravoTia.", "Fechando instâncias do BravoTia em execução.", "Çalışan BravoTia örnekleri kapatılıyor.", "Закрытие запущенных экземпляров BravoTia.", "Ukončování spuštěných instancí BravoTia.", "Stänger körande BravoTia-instanser."),
        ["Entferne Verknüpfungen."] = V("Entferne Verknüpfungen.", "Removing shortcuts.", "Suppression des raccourcis.", "Eliminando accesos directos.", "Rimozione dei collegamenti.", "Snelkoppelingen verwijderen.", "Usuwanie skrótów.", "Removendo atalhos.", "Kısayollar kaldırılıyor.", "Удаление ярлыков.", "Odebírání zástupců.", "Tar bort genvägar."),
        ["Entferne Windows-Integrationen."] = V("Entferne Windows-Integrationen.", "Removing Windows integrations.", "Suppression des intégrations Windows.", "Eliminando integraciones de Windows.", "Rimozione delle integrazioni di Windows.", "Windows-integraties verwijderen.", "Usuwanie integracji z systemem Windows.", "Removendo integrações do Windows.", "Windows entegrasyonları kaldırılıyor.", "Удаление интеграций Windows.", "Odebírání integrací Windows.", "Tar bort Windows-integrationer."),
        ["Entferne Windows-Deinstallationseintrag."] = V("Entferne Windows-Deinstallationseintrag.", "Removing the Windows uninstall entry.", "Suppression de l'entrée de désinstallation Windows.", "Eliminando la entrada de desinstalación de Windows.", "Rimozione della voce di disinstallazione di Windows.", "Windows-verwijdervermelding verwijderen.", "Usuwanie wpisu deinstalacji systemu Windows.", "Removendo a entrada de desinstalação do Windows.", "Windows kaldırma kaydı siliniyor.", "Удаление записи удаления Windows.", "Odebírání odinstalační položky Windows.", "Tar bort Windows-avinstallationsposten."),
        ["Entferne Programmdateien."] = V("Entferne Programmdateien.", "Removing program files.", "Suppression des fichiers du programme.", "Eliminando archivos del programa.", "Rimozione dei file del programma.", "Programmabestanden verwijderen.", "Usuwanie plików programu.", "Removendo arquivos do programa.", "Program dosyaları kaldırılıyor.", "Удаление файлов программы.", "Odebírání souborů programu.", "Tar bort programfiler."),
        ["Entferne lokale Benutzerdaten und Lizenzcache."] = V("Entferne lokale Benutzerdaten und Lizenzcache.", "Removing local user data and license cache.", "Suppression des données utilisateur locales et du cache de licence.", "Eliminando datos de usuario locales y caché de licencia.", "Rimozione dei dati utente locali e della cache della licenza.", "Lokale gebruikersgegevens en licentiecache verwijderen.", "Usuwanie lokalnych danych użytkownika i pamięci licencji.", "Removendo dados locais do usuário e cache da licença.", "Yerel kullanıcı verileri ve lisans önbelleği kaldırılıyor.", "Удаление локальных данных пользователя и кэша лицензии.", "Odebírání místních uživatelských dat a mezipaměti licence.", "Tar bort lokala användardata och licenscache."),
        ["Deinstallation abgeschlossen."] = V("Deinstallation abgeschlossen.", "Uninstallation completed.", "Désinstallation terminée.", "Desinstalación completada.", "Disinstallazione completata.", "Verwijderen voltooid.", "Odinstalowanie zakończone.", "Desinstalação concluída.", "Kaldırma tamamlandı.", "Удаление завершено.", "Odinstalace dokončena.", "Avinstallationen är klar."),
        ["Setup-Pfad konnte nicht ermittelt werden."] = V("Setup-Pfad konnte nicht ermittelt werden.", "The setup path could not be determined.", "Impossible de déterminer le chemin du programme d'installation.", "No se pudo determinar la ruta del instalador.", "Impossibile determinare il percorso del setup.", "Het pad van de installatie kon niet worden bepaald.", "Nie można ustalić ścieżki instalatora.", "Não foi possível determinar o caminho do instalador.", "Kurulum yolu belirlenemedi.", "Не удалось определить путь к установщику.", "Cestu k instalátoru nelze zjistit.", "Sökvägen till installationsprogrammet kunde inte fastställas."),
        ["Erhöhte Deinstallation konnte nicht gestartet werden."] = V("Erhöhte Deinstallation konnte nicht gestartet werden.", "The elevated uninstallation could not be started.", "Impossible de lancer la désinstallation avec droits élevés.", "No se pudo iniciar la desinstalación con privilegios elevados.", "Impossibile avviare la disinstallazione con privilegi elevati.", "Verwijderen met verhoogde rechten kon niet worden gestart.", "Nie można uruchomić deinstalacji z podwyższonymi uprawnieniami.", "Não foi possível iniciar a desinstalação com privilégios elevados.", "Yükseltilmiş kaldırma başlatılamadı.", "Не удалось запустить удаление с повышенными правами.", "Odinstalaci se zvýšenými oprávněními nelze spustit.", "Avinstallationen med förhöjd behörighet kunde inte startas."),
        ["Temporäre Deinstallation konnte nicht gestartet werden."] = V("Temporäre Deinstallation konnte nicht gestartet werden.", "The temporary uninstaller could not be started.", "Impossible de lancer le programme de désinstallation temporaire.", "No se pudo iniciar el desinstalador temporal.", "Impossibile avviare il programma di disinstallazione temporaneo.", "Het tijdelijke verwijderprogramma kon niet worden gestart.", "Nie można uruchomić tymczasowego deinstalatora.", "Não foi possível iniciar o desinstalador temporário.", "Geçici kaldırma programı başlatılamadı.", "Не удалось запустить временную программу удаления.", "Dočasný odinstalační program nelze spustit.", "Det tillfälliga avinstallationsprogrammet kunde inte startas."),
        ["Der Installations-Payload wurde nicht gefunden. Bitte Setup-Paket neu erstellen."] = V("Der Installations-Payload wurde nicht gefunden. Bitte Setup-Paket neu erstellen.", "The installation payload was not found. Please rebuild the setup package.", "Le contenu d'installation est introuvable. Recrée le paquet d'installation.", "No se encontró el contenido de instalación. Vuelve a crear el paquete de instalación.", "Il contenuto di installazione non è stato trovato. Ricrea il pacchetto di setup.", "De installatie-inhoud is niet gevonden. Maak het installatiepakket opnieuw.", "Nie znaleziono zawartości instalacji. Utwórz ponownie pakiet instalacyjny.", "O conteúdo da instalação não foi encontrado. Recrie o pacote de instalação.", "Kurulum içeriği bulunamadı. Lütfen kurulum paketini yeniden oluşturun.", "Содержимое установки не найдено. Пересоберите установочный пакет.", "Instalační obsah nebyl nalezen. Vytvořte instalační balíček znovu.", "Installationsinnehållet hittades inte. Skapa installationspaketet på nytt."),
        ["Windows-Deinstallationseintrag konnte nicht erstellt werden."] = V("Windows-Deinstallationseintrag konnte nicht erstellt werden.", "The Windows uninstall entry could not be created.", "Impossible de créer l'entrée de désinstallation Windows.", "No se pudo crear la entrada de desinstalación de Windows.", "Impossibile creare la voce di disinstallazione di Windows.", "De Windows-verwijdervermelding kon niet worden gemaakt.", "Nie można utworzyć wpisu deinstalacji systemu Windows.", "Não foi possível criar a entrada de desinstalação do Windows.", "Windows kaldırma kaydı oluşturulamadı.", "Не удалось создать запись удаления Windows.", "Odinstalační položku Windows nelze vytvořit.", "Windows-avinstallationsposten kunde inte skapas."),
        ["Windows Script Host ist nicht verfügbar."] = V("Windows Script Host ist nicht verfügbar.", "Windows Script Host is not available.", "Windows Script Host n'est pas disponible.", "Windows Script Host no está disponible.", "Windows Script Host non è disponibile.", "Windows Script Host is niet beschikbaar.", "Windows Script Host jest niedostępny.", "O Windows Script Host não está disponível.", "Windows Script Host kullanılamıyor.", "Windows Script Host недоступен.", "Windows Script Host není k dispozici.", "Windows Script Host är inte tillgängligt."),
        ["Windows Script Host konnte nicht gestartet werden."] = V("Windows Script Host konnte nicht gestartet werden.", "Windows Script Host could not be started.", "Impossible de démarrer Windows Script Host.", "No se pudo iniciar Windows Script Host.", "Impossibile avviare Windows Script Host.", "Windows Script Host kon niet worden gestart.", "Nie można uruchomić Windows Script Host.", "Não foi possível iniciar o Windows Script Host.", "Windows Script Host başlatılamadı.", "Не удалось запустить Windows Script Host.", "Windows Script Host nelze spustit.", "Windows Script Host kunde inte startas."),
        ["Bitte einen Installationsordner auswählen."] = V("Bitte einen Installationsordner auswählen.", "Please choose an installation folder.", "Choisis un dossier d'installation.", "Elige una carpeta de instalación.", "Scegli una cartella di installazione.", "Kies een installatiemap.", "Wybierz folder instalacji.", "Escolha uma pasta de instalação.", "Lütfen bir kurulum klasörü seçin.", "Выберите папку установки.", "Vyberte instalační složku.", "Välj en installationsmapp."),
        ["Der Installationsordner darf kein Laufwerksstamm sein."] = V("Der Installationsordner darf kein Laufwerksstamm sein.", "The installation folder must not be a drive root.", "Le dossier d'installation ne doit pas être la racine d'un lecteur.", "La carpeta de instalación no puede ser la raíz de una unidad.", "La cartella di installazione non può essere la radice di un'unità.", "De installatiemap mag geen stationsroot zijn.", "Folder instalacji nie może być katalogiem głównym dysku.", "A pasta de instalação não pode ser a raiz de uma unidade.", "Kurulum klasörü bir sürücü kökü olamaz.", "Папка установки не может быть корнем диска.", "Instalační složka nesmí být kořenem jednotky.", "Installationsmappen får inte vara en enhetsrot."),
        ["Der Installationsordner enthält fremde Dateien. Bitte einen leeren Ordner oder den bisherigen BravoTia-Ordner wählen."] = V("Der Installationsordner enthält fremde Dateien. Bitte einen leeren Ordner oder den bisherigen BravoTia-Ordner wählen.", "The installation folder contains other files. Please choose an empty folder or the previous BravoTia folder.", "Le dossier d'installation contient d'autres fichiers. Choisis un dossier vide ou l'ancien dossier de BravoTia.", "La carpeta de instalación contiene otros archivos. Elige una carpeta vacía o la carpeta anterior de BravoTia.", "La cartella di installazione contiene altri file. Scegli una cartella vuota o la cartella precedente di BravoTia.", "De installatiemap bevat andere bestanden. Kies een lege map of de vorige BravoTia-map.", "Folder instalacji zawiera inne pliki. Wybierz pusty folder lub dotychczasowy folder BravoTia.", "A pasta de instalação contém outros arquivos. Escolha uma pasta vazia ou a pasta anterior do BravoTia.", "Kurulum klasörü başka dosyalar içeriyor. Lütfen boş bir klasör veya önceki BravoTia klasörünü seçin.", "Папка установки содержит другие файлы. Выберите пустую папку или прежнюю папку BravoTia.", "Instalační složka obsahuje jiné soubory. Vyberte prázdnou složku nebo dosavadní složku BravoTia.", "Installationsmappen innehåller andra filer. Välj en tom mapp eller den tidigare BravoTia-mappen.")
    };

    /// <summary>
    /// This is for engine messages that embed a runtime value and so cannot be exact keys. Patterns
    /// are tried in array order and the first match wins, so the generic "konnte nicht ausgeführt
    /// werden" pattern must stay after the more specific ones. Each template is passed to
    /// string.Format, so a literal brace in a translation must be doubled or Format throws
    /// FormatException.
    /// </summary>
    private static readonly (Regex Pattern, string[] Values)[] EngineMessagePatterns =
    [
        (new Regex(@"^BravoTia läuft noch und wird geschlossen \(PID (?<value>\d+)\)\.$"), V("BravoTia läuft noch und wird geschlossen (PID {0}).", "BravoTia is still running and will be closed (PID {0}).", "BravoTia est encore en cours d'exécution et va être fermé (PID {0}).", "BravoTia sigue en ejecución y se cerrará (PID {0}).", "BravoTia è ancora in esecuzione e verrà chiuso (PID {0}).", "BravoTia draait nog en wordt gesloten (PID {0}).", "BravoTia nadal działa i zostanie zamknięty (PID {0}).", "O BravoTia ainda está em execução e será fechado (PID {0}).", "BravoTia hâlâ çalışıyor ve kapatılacak (PID {0}).", "BravoTia ещё работает и будет закрыт (PID {0}).", "BravoTia stále běží a bude ukončen (PID {0}).", "BravoTia körs fortfarande och stängs (PID {0}).")),
        (new Regex(@"^BravoTia konnte nicht geschlossen werden: (?<value>.*)$", RegexOptions.Singleline), V("BravoTia konnte nicht geschlossen werden: {0}", "BravoTia could not be closed: {0}", "Impossible de fermer BravoTia : {0}", "No se pudo cerrar BravoTia: {0}", "Impossibile chiudere BravoTia: {0}", "BravoTia kon niet worden gesloten: {0}", "Nie można zamknąć BravoTia: {0}", "Não foi possível fechar o BravoTia: {0}", "BravoTia kapatılamadı: {0}", "Не удалось закрыть BravoTia: {0}", "BravoTia nelze ukončit: {0}", "BravoTia kunde inte stängas: {0}")),
        (new Regex(@"^(?<value>.+?) konnte nicht ausgeführt werden: (?<detail>.*)$", RegexOptions.Singleline), V("{0} konnte nicht ausgeführt werden: {1}", "{0} could not be run: {1}", "Impossible d'exécuter {0} : {1}", "No se pudo ejecutar {0}: {1}", "Impossibile eseguire {0}: {1}", "{0} kon niet worden uitgevoerd: {1}", "Nie można wykonać {0}: {1}", "Não foi possível executar {0}: {1}", "{0} çalıştırılamadı: {1}", "Не удалось выполнить {0}: {1}", "{0} nelze spustit: {1}", "{0} kunde inte köras: {1}"))
    ];

    /// <summary>
    /// Parameter order is the index contract: de=0, en=1, fr=2, es=3, it=4, nl=5, pl=6, pt=7, tr=8,
    /// ru=9, cs=10, sv=11. Reordering parameters or enum members silently shows the wrong language.
    /// It does not throw, because every array still has twelve entries.
    /// </summary>
    private static string[] V(string de, string en, string fr, string es, string it, string nl, string pl, string pt, string tr, string ru, string cs, string sv) =>
        [de, en, fr, es, it, nl, pl, pt, tr, ru, cs, sv];

    /// <summary>
    /// Returns the UI string for the key in the given language. An unknown key comes back
    /// unchanged, so a typo shows up on screen instead of crashing setup.
    /// </summary>
    public static string Text(SetupLanguage language, string key)
    {
        // The language's numeric value is used directly as the array index. A value outside 0–11
        // throws IndexOutOfRangeException.
        return Texts.TryGetValue(key, out var values) ? values[(int)language] : key;
    }

    /// <summary>
    /// Translates a German engine message into the chosen language. It tries exact matches first,
    /// then the value-capturing patterns. Anything unrecognised is returned unchanged, still in
    /// German.
    /// </summary>
    public static string TranslateEngineMessage(SetupLanguage language, string message)
    {
        // An exact match is checked before the regex patterns. This is cheaper, and it also keeps
        // a fixed message from being caught by the generic "konnte nicht ausgeführt werden"
        // pattern.
        if (EngineMessages.TryGetValue(message, out var values))
        {
            return values[(int)language];
        }

        foreach (var (pattern, patternValues) in EngineMessagePatterns)
        {
            // The patterns are anchored with ^ and $, so they match whole messages only. A message
            // with extra text before or after falls through untranslated.
            var match = pattern.Match(message);
            if (match.Success)
            {
                // Both groups are always passed. A template that uses only {0} ignores the second
                // argument. A group a pattern does not define has an empty Value, so no null
                // reaches Format. Captured text is inserted verbatim and not translated. For
                // example, "tool.exe konnte nicht ausgeführt werden: Zugriff verweigert" in
                // English becomes "tool.exe could not be run: Zugriff verweigert".
                return string.Format(patternValues[(int)language], match.Groups["value"].Value, match.Groups["detail"].Value);
            }
        }

        // Unknown messages are still shown, in the engine's German, rather than dropped.
        return message;
    }

    /// <summary>
    /// Throws KeyNotFoundException if the language has no entry in CultureNames. GetCultureInfo
    /// returns a cached, read-only CultureInfo.
    /// </summary>
    public static CultureInfo CultureFor(SetupLanguage language) =>
        CultureInfo.GetCultureInfo(CultureNames[language]);

    /// <summary>
    /// Chooses the setup language in this order: a saved choice in settings.json, then the OS UI
    /// language, then English. A missing, unreadable or malformed settings file is not an error; it
    /// only skips the first step.
    /// </summary>
    public static SetupLanguage LoadSavedOrSystemLanguage()
    {
        try
        {
            // A missing file or folder raises FileNotFoundException or DirectoryNotFoundException.
            // Both are IOExceptions and are caught below. A JSON "null" document deserializes to
            // null and is handled by the check that follows.
            var settings = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(SettingsPath));
            // The saved name is parsed case-insensitively, so "german" and "German" are both
            // accepted. A name that does not parse falls through to the system language instead of
            // failing.
            if (settings is not null
                && settings.TryGetValue("Language", out var saved)
                && Enum.TryParse(saved, true, out SetupLanguage language))
            {
                return language;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // No saved language yet: fall back to the system language.
        }

        // Only the language part of the UI culture is used, so any region maps to this table's
        // single culture for that language. For example, de-AT or de-CH gives German, and pt-PT
        // gives Portuguese (pt-BR).
        var system = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        foreach (var (language, cultureName) in CultureNames)
        {
            // The appended "-" forces the whole two-letter code to match the start of the culture
            // name. For example, "de" matches "de-DE". The invariant culture's code matches
            // nothing here and ends in English.
            if (cultureName.StartsWith(system + "-", StringComparison.OrdinalIgnoreCase))
            {
                return language;
            }
        }

        // This is the fallback when the OS UI language is not one of the twelve.
        return SetupLanguage.English;
    }

    /// <summary>
    /// Saves the chosen language so the next run opens in it. Failure is tolerated, so this never
    /// stops setup for I/O or permission errors.
    /// </summary>
    public static void SaveLanguage(SetupLanguage language)
    {
        try
        {
            // The BravoTia folder under AppData may not exist on a first run. CreateDirectory does
            // nothing if it already exists. GetDirectoryName cannot return null here, because
            // SettingsPath always has a parent folder.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            // Overwrites the whole file with a single Language entry, so any other keys already in
            // settings.json are dropped. The value is the enum name, which the case-insensitive
            // parse in LoadSavedOrSystemLanguage reads back.
            File.WriteAllText(SettingsPath, JsonSerializer.Serialize(new Dictionary<string, string> { ["Language"] = language.ToString() }));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The language choice is a convenience; setup continues without it.
        }
    }

    /// <summary>
    /// Per-user roaming AppData\BravoTia\settings.json. It is rebuilt on every access, so load and
    /// save always use the same location for the current user.
    /// </summary>
    private static string SettingsPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "BravoTia",
        SettingsFileName);
}
