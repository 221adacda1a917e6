-- Translator 1: strings shared by every module.
INSERT INTO Strings VALUES (1, 'Units', 'Units', 'Unités', 'Einheiten');
INSERT INTO ControlStrings VALUES (1, 'OK', 'OK', 'OK', 'OK'), (2, 'Cancel', 'Cancel', 'Annuler', 'Abbrechen');
INSERT INTO ToolTips VALUES (2, 'Close without saving', 'Close without saving', 'Fermer sans enregistrer', NULL);
