-- Translator 2: the strings of one module's window.
INSERT INTO ControlStrings VALUES (10, 'Length', 'Length', 'Longueur', 'Länge'), (11, 'Translate', 'Translate', 'Traduire', NULL);
INSERT INTO ToolTips VALUES (10, 'Length of the element', 'Length of the element', NULL, NULL);
INSERT INTO SuperToolTips VALUES (11, '<H>Translate<S>Opens the translation assistant', NULL, NULL, NULL);
