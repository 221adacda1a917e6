-- The AI assistant's translation database (AiAssitantCompClient.adb), as TranslationDbContext maps it.
-- Languages: one row per language, by Windows language id, naming its column in Strings.
-- Strings: one row per string; DEV holds the key that the code looks the string up by.
CREATE TABLE Languages (IdLanguage INTEGER PRIMARY KEY, LanguageName TEXT NOT NULL);
CREATE TABLE Strings (IdAutomation INTEGER PRIMARY KEY, DEV TEXT, ENG_INT TEXT, BG TEXT, CN_TW TEXT, CZ TEXT,
  GE TEXT, ES TEXT, FR TEXT, IT TEXT, JP TEXT, KO TEXT, NL TEXT, PL TEXT, PT_BR TEXT, RO TEXT, RU TEXT, SK TEXT,
  TR TEXT, CN TEXT, ENG_UK TEXT, PT TEXT, FR_CA TEXT, Comments TEXT, Erased TEXT NOT NULL DEFAULT 'N');

INSERT INTO Languages VALUES (9, 'ENG_INT'), (1026, 'BG'), (1028, 'CN_TW'), (1029, 'CZ'), (1031, 'GE'),
  (1034, 'ES'), (1036, 'FR'), (1040, 'IT'), (1041, 'JP'), (1042, 'KO'), (1043, 'NL'), (1045, 'PL'),
  (1046, 'PT_BR'), (1048, 'RO'), (1049, 'RU'), (1051, 'SK'), (1055, 'TR'), (2052, 'CN'), (2057, 'ENG_UK'),
  (2070, 'PT'), (3084, 'FR_CA');

INSERT INTO Strings (IdAutomation, DEV, ENG_INT, FR) VALUES
  (1, 'removeAttachmentTooltip', 'Remove attachment', 'Retirer la pièce jointe'),
  (2, 'search.title', 'Search chats', 'Rechercher dans les discussions'),
  (3, 'search.placeholder', 'Search...', 'Rechercher...'),
  (4, 'search.noresults', 'No results', 'Aucun résultat'),
  (5, 'settingsAre_you_sure_you_want_to_erase_Hesiod_s_memory_', 'Are you sure you want to erase Hesiod''s memory?', 'Voulez-vous vraiment effacer la mémoire de Hesiod ?'),
  (6, 'settingsDelete_all_previous_discussions_and_files_you_shared_in_this_assistant__Are_you_sure_you_want_to_do_it_', 'Delete all previous discussions and files you shared in this assistant. Are you sure you want to do it?', 'Supprimer toutes les discussions précédentes et les fichiers partagés dans cet assistant. Voulez-vous vraiment le faire ?'),
  (7, 'settingsingConfirmation', 'Confirmation', 'Confirmation'),
  (8, 'settingsSettings', 'Settings', 'Paramètres'),
  (9, 'settingsChat', 'Chat', 'Discussion'),
  (10, 'settingsSkills', 'Skills', 'Compétences'),
  (11, 'settingsConnected_storage', 'Connected storage', 'Stockage connecté'),
  (12, 'settingsUsage', 'Usage', 'Utilisation'),
  (13, 'settingsAbout', 'About', 'À propos'),
  (14, 'settingsEnable_assistant_for_hesiod', 'Enable assistant for Hesiod', 'Activer l''assistant Hesiod'),
  (15, 'settingsDelete_all_previous_discussions__files_you_shared_in_this_assistant', 'Delete all previous discussions & files you shared in this assistant', 'Supprimer toutes les discussions précédentes et les fichiers partagés dans cet assistant'),
  (16, 'settingsDelete_all', 'Delete all', 'Tout supprimer'),
  (17, 'settingsDelete_memory', 'Delete memory', 'Supprimer la mémoire'),
  (18, 'settingsDelete', 'Delete', 'Supprimer'),
  (19, 'settingsManage_connections_to_storage_solutions', 'Manage connections to storage solutions', 'Gérer les connexions aux solutions de stockage'),
  (20, 'settingsManage', 'Manage', 'Gérer'),
  (21, 'settingsToken_usage', 'Token usage', 'Utilisation des jetons'),
  (22, 'settingsQuota_information_not_available', 'Quota information not available', 'Informations de quota non disponibles'),
  (23, 'settingsremaining', 'Remaining: {0}', 'Restant : {0}'),
  (24, 'settingsın_limit', 'Limit reached', 'Limite atteinte'),
  (25, 'settingsHesiod__welvidex_s_ai_assistant', 'Hesiod, Welvidex''s AI assistant', 'Hesiod, l''assistant IA de Welvidex'),
  (26, 'CONNECTION_DIALOG_TITLE', 'Storage connections', 'Connexions de stockage'),
  (27, 'CONNECTIONS_DIALOG_ACTIVE_CONNECTIONS', 'Active connections', 'Connexions actives'),
  (28, 'CONNECTIONS_DIALOG_NO_CONNECTIONS', 'No connections yet', 'Aucune connexion pour le moment'),
  (29, 'CONNECTIONS_DIALOG_DISCONNECT_BTN_TEXT', 'Disconnect', 'Déconnecter'),
  (30, 'CONNECTIONS_DIALOG_ADD_CONNECTION', 'Add a connection', 'Ajouter une connexion'),
  (31, 'CONNECTIONS_DIALOG_SHAREPOINT_DESC', 'Let the assistant search and read your SharePoint and OneDrive files.', 'Permettre à l''assistant de rechercher et de lire vos fichiers SharePoint et OneDrive.'),
  (32, 'CONNECTIONS_DIALOG_CONNECT_SHAREPOINT', 'Connect SharePoint', 'Connecter SharePoint'),
  (33, 'CONNECTIONS_DIALOG_CLOSE_BTN_TEXT', 'Close', 'Fermer'),
  (34, 'CONNECTIONS_DIALOG_CONNECTION_LIMIT_TEXT', 'A SharePoint account is already connected. Disconnect it before connecting another one.', 'Un compte SharePoint est déjà connecté. Déconnectez-le avant d''en connecter un autre.'),
  (35, 'CONNECTIONS_DIALOG_CONNECTION_LIMIT_TITLE', 'Connection limit', 'Limite de connexions'),
  (36, 'CONNECTIONS_DIALOG_SHAREPOINT_STATUS_AUTHORISATION_OPENING_BROWSER', 'Opening the browser for authorisation...', 'Ouverture du navigateur pour l''autorisation...'),
  (37, 'CONNECTIONS_DIALOG_SHAREPOINT_STATUS_CONNECTED', 'Connected to SharePoint', 'Connecté à SharePoint'),
  (38, 'CONNECTIONS_DIALOG_SHAREPOINT_STATUS_CONNECTED_MESSAGE_BOX_TEXT', 'SharePoint is connected. The assistant can now use your files.', 'SharePoint est connecté. L''assistant peut maintenant utiliser vos fichiers.'),
  (39, 'CONNECTIONS_DIALOG_SHAREPOINT_STATUS_CONNECTED_MESSAGE_BOX_TITLE', 'SharePoint connected', 'SharePoint connecté'),
  (40, 'CONNECTIONS_DIALOG_SHAREPOINT_STATUS_CONNECTION_TIMEOUT', 'The sign-in timed out. Please try again.', 'La connexion a expiré. Veuillez réessayer.'),
  (41, 'CONNECTIONS_DIALOG_SHAREPOINT_STATUS_CONNECTION_FAILED', 'Connection failed', 'Échec de la connexion'),
  (42, 'CONNECTIONS_DIALOG_DISCONNECT_MSG', 'Do you want to disconnect', 'Voulez-vous déconnecter'),
  (43, 'CONNECTIONS_DIALOG_FILES_NEVER_DELETED', 'Your files are never deleted: the assistant only stops reading them.', 'Vos fichiers ne sont jamais supprimés : l''assistant cesse seulement de les lire.'),
  (44, 'CONNECTIONS_DIALOG_DISCONNECT_MSG_TITLE', 'Disconnect storage', 'Déconnecter le stockage'),
  (47, 'chat.newChat', 'New chat', 'Nouvelle discussion'),
  (48, 'chat.history', 'Chat history', 'Historique des discussions'),
  (49, 'chat.attach', 'Attach files', 'Joindre des fichiers'),
  (50, 'chat.microphone', 'Dictate', 'Dicter'),
  (51, 'chat.send', 'Send', 'Envoyer'),
  (52, 'chat.stop', 'Stop', 'Arrêter'),
  (53, 'chat.placeholder', 'Ask Hesiod...', 'Demandez à Hesiod...');

INSERT INTO Strings (IdAutomation, DEV, ENG_INT, Comments) VALUES
  (45, 'Common.Session.SupervisorForcedContinuation', 'You stopped before the task was finished. Continue working on it and use the tools you need to complete it.', 'Sent to a worker agent, not shown to the user'),
  (46, 'UseSourceWithAnswer', 'Use the following sources to answer, and name the ones you use', 'Sent to the model, not shown to the user');
