DLL = src/bin/Document_submit2.dll

$(DLL): src/*.cs stubs/*.cs
	mkdir -p $(@D)
	mcs -t:library -out:$@ -r:System.Web -r:System.Web.Services -r:System.Security -r:System.Configuration $^

start: $(DLL)
	nginx -p $(CURDIR) -c nginx.conf & fastcgi-mono-server4 /applications=/:src /socket=tcp:127.0.0.1:9000

test: $(DLL)
	makecert -r -n CN=Tests -p12 tests/test.p12 test tests/test.cer
	mcs -out:tests/Tests.exe -r:System.Security tests/Tests.cs
	setsid $(MAKE) start >tests/server.log 2>&1 & mono tests/Tests.exe; s=$$?; kill -- -$$!; exit $$s
