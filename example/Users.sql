-- Example users. Both have the password Welcome-2026; ben.kraus is deleted and cannot sign in.
INSERT INTO MDE2User (UserId, EmployeeId, RoleId, Username, HashKey, Password, InsertedOn, IsDeleted)
VALUES (1, 1001, 2, 'anna.meyer', 'x7Qe2LmP', '+FbYiNPMlxt408jkqADVhmFMzrqEtiGXO5uRBGbSWF/0DAQ1uhI1+lZINH+pllDlfS+KP+OSj9J2zSfN5uM8mA==', '2026-12-01 08:30:00', 0);
INSERT INTO MDE2User (UserId, EmployeeId, RoleId, Username, HashKey, Password, InsertedOn, IsDeleted)
VALUES (2, 1002, 3, 'ben.kraus', 'Rk93TzaW', 'OFYB6vt9ftyOUuY21Yc/iqMlIR12NXvNse1LWqKl4MSWaRtm+92DBtnAxRD3sPaARn5wJvZ2VMS1caGzFUKwMA==', '2026-12-01 08:30:00', 1);
