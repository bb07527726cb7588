-- SMS providers the SMS core can load (Sms_Provider.ID is the configured provider id).
INSERT INTO Sms_Provider (ID, Name, AssemblyFile, TypeName)
VALUES (1, N'OpenMAS', 'Dorvitec.Sms.OpenMAS.dll', 'Dorvitec.Sms.OpenMAS.PostMsgAPI')
INSERT INTO Sms_Provider (ID, Name, AssemblyFile, TypeName)
VALUES (2, N'YM (Emay)', 'Dorvitec.Sms.YM.dll', 'Dorvitec.Sms.YM.PostMsgAPI')
GO
