-- Stand-in for Ixlelin's sign-in, which is not rebuilt: the live session STANDIN of user ADMIN from 127.0.0.1, with the ACCESS right on UID22002A.
INSERT INTO ZZLIVETM VALUES('STANDIN', 'ADMIN', 'en', '127.0.0.1');
INSERT INTO ZZRIGHTM VALUES('UID22002A', 'ADMIN', 'ACCESS');
